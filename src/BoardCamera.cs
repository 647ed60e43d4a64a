using System;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Scroll steps the on-screen track height between 1 and 4 pixels; panning and zoom changes snap
/// the camera so track edges land on whole pixels.
/// </summary>
public class BoardCamera : MonoBehaviour {
    public float moveSpeedMinZoom;
    public float moveSpeedMaxZoom;

    private int? trackPixelHeight;

    /**
     * Camera orthographicSize which means its vertical size in unity units
     */
    private static float Zoom {
        get { return Camera.main.orthographicSize; }
        set { Camera.main.orthographicSize = value; }
    }

    private static Vector3 CameraPosition {
        get { return Camera.main.transform.position; }
        set { Camera.main.transform.position = value; }
    }

    private void Update() {
        var zoomDelta = Input.GetAxis("Mouse ScrollWheel");
        if (zoomDelta != 0) {
            AdjustZoom(zoomDelta);
        }

        var xDelta = Input.GetAxis("Horizontal");
        var zDelta = Input.GetAxis("Vertical");
        if (xDelta != 0 || zDelta != 0) {
            AdjustPosition(xDelta, zDelta);
        }
    }

    /**
     * Sets zoom to fit in height in pixels.
     * Could (rarely) result in a zoom lower than the minimal.
     */
    public void ZoomToDisplayWhole(int height) {
        Camera.main.orthographicSize = PixelPerfectZoom(height / Camera.main.aspect);
    }

    public void ZoomToBound(Bounds bounds) {
        Camera.main.transform.position = PixelPerfectPosition(new Vector3(bounds.center.x - 10, 100,
            bounds.center.z - 10));
    }

    private void AdjustPosition(float xDelta, float zDelta) {
        var direction = new Vector3(xDelta, 0, zDelta).normalized;
        var damping = Mathf.Max(Mathf.Abs(xDelta), Mathf.Abs(zDelta));
        // Lerp's t runs from 0 at the smallest zoom (4-pixel tracks) to 1 at the largest (1-pixel
        // tracks), so the speed grows with the viewed area.
        var t = (Zoom - OrthographicSizeForTrackWidth(4)) / (OrthographicSizeForTrackWidth(1) - OrthographicSizeForTrackWidth(4));
        var distance = Mathf.Lerp(moveSpeedMinZoom, moveSpeedMaxZoom, t) * damping * Time.deltaTime;

        CameraPosition = PixelPerfectPosition(CameraPosition + direction * distance);
    }

    private void AdjustZoom(float delta) {
        // The zoom step is kept as an integer so repeated scrolls never drift. It is derived from
        // the current size again when something else (a loaded game, ZoomToDisplayWhole) changed it.
        if (trackPixelHeight == null || Zoom != OrthographicSizeForTrackWidth((int) trackPixelHeight)) {
            trackPixelHeight = (int) TrackPixelHeight(Zoom);
        }
        // Only the sign of the scroll counts: one notch changes track height by exactly one pixel,
        // whatever the wheel speed.
        trackPixelHeight += Math.Sign(delta);
        if (trackPixelHeight > 4) {
            trackPixelHeight = 4;
        }

        if (trackPixelHeight < 1) {
            trackPixelHeight = 1;
        }

        // Zoom must change before snapping, because PixelPerfectPosition picks its grid from the
        // current orthographic size.
        Zoom = OrthographicSizeForTrackWidth((int) trackPixelHeight);
        CameraPosition = PixelPerfectPosition(CameraPosition);
    }

    /**
     * track width depends on height of Screen, track length on the width and camera size. If the size parameter
     * and the resulting camera position would result in an in-between pixel then nearest pixel is chosen.
     * Thus, track with of 1 never has a camera size containing a 0.5 and thus look wrong.
     * Expects the camera's orthographic size the be a perfect pixel fit - use PixelPerfectZoom and PixelPerfectPosition
     * before.
     */
    private static Vector3 PixelPerfectPosition(Vector3 position) {
        var z = position.z;
        var x = position.x;
        // The cast truncates, so a size between two pixel-perfect values falls into the lower
        // track-height case.
        switch ((int) TrackPixelHeight(Camera.main.orthographicSize)) {
            case 1:
                // Each case snaps to a grid step with an offset, chosen per track height; heights
                // above 4 fall to the default grid below.
                x = Align(x, 8, 2);
                z = Align(z, 8, 2);
                break;
            case 2:
                x = Align(x, 4, 0);
                z = Align(z, 4, 0);
                break;
            case 3:
                x = Align(x, 8, 6);
                z = Align(z, 8, 4);
                break;
            case 4:
                x = Align(x, 2, 1);
                z = Align(z, 2, 0);
                break;
            default:
                x = Align(x, (int) TrackPixelHeight(Camera.main.orthographicSize),
                    (int) TrackPixelHeight(Camera.main.orthographicSize) / 2);
                z = Align(z, (int) TrackPixelHeight(Camera.main.orthographicSize),
                    (int) TrackPixelHeight(Camera.main.orthographicSize) / 2);
                break;
        }

        return new Vector3(x, position.y, z);
    }

    /**
     * find matching zoom to an ortho magnitude which is good for 8 pixel width or above. The matching zoom might be
     * lower than the minimal zoom.
     */
    private static float PixelPerfectZoom(float orthographicSize) {
        var trackWidth = TrackPixelHeight(orthographicSize);
        var roundedTrackWidth = (int) Math.Round(trackWidth);
        return OrthographicSizeForTrackWidth(roundedTrackWidth);
    }

    /// <summary>
    /// Floors value onto the grid offset + k*step. Example: value=13, step=8, offset=2 gives floor(11/8)=1, so 1*8+2=10.
    /// </summary>
    private static float Align(float value, int step, int offset) {
        value -= offset;
        value /= step;
        var i = (int) Math.Floor(value);
        return (i * step) + offset;
    }

    /// <summary>
    /// Example: a 1080-pixel-high screen with a 2-pixel track gives 1080*8/2/2 = 2160.
    /// </summary>
    private static float OrthographicSizeForTrackWidth(int trackWidth) {
        // vertical size = vertical pixels * pixel width / camera size.
        // vertical pixels = rendered screen height. vertical view area (unity units) = 2 * orthographic size
        return Screen.height * 8f / 2f / trackWidth;
    }

    /**
     * inverse operation of OrthographicSizeForTrackWidth
     */
    private static float TrackPixelHeight(float orthographicSize) {
        // track width = vertical view area / vertical pixels * pixel width
        // vertical pixels = rendered screen height. vertical view area (unity units) = 2 * orthographic size
        return Screen.height * 8 / 2 / orthographicSize;
    }

    /// <summary>
    /// Holds a snapshot of the main camera's position and size; Load writes them back directly
    /// without re-snapping.
    /// </summary>
    [Serializable]
    public class SavedBoardCamera {
        private readonly float x;
        private readonly float y;
        private readonly float z;
        private readonly float zoom;

        public SavedBoardCamera() {
            x = CameraPosition.x;
            y = CameraPosition.y;
            z = CameraPosition.z;
            zoom = Zoom;
        }

        public void Load() {
            CameraPosition = new Vector3(x, y, z);
            Zoom = zoom;
        }
    }
}
