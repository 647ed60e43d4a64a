using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
    public class ContractTest : BaseIntegrationTest
    {
        /// <summary>
        /// On the campaign with East End, its only border station, switched off, no contract can
        /// start or end at a border: new contracts are drawn without an error, and none is made.
        /// </summary>
        [UnityTest]
        public IEnumerator NoContractWithoutActiveBorderStation()
        {
            SetupScene();
            yield return new WaitForEndOfFrame();
            var stations = GameController.LevelController.LoadLevel("campaign").Stations;
            foreach (var track in stations["East End"].Tracks.Values)
            {
                track.Active = false;
            }

            for (int i = 0; i < 20; i++)
            {
                Assert.DoesNotThrow(GameController.ContractController.NewContract);
            }
            Assert.IsEmpty(GameController.ContractController.Contracts);
        }
    }
}
