/*
 * Checks the pool round trip: a returned Piece is deactivated, the next GetPooledInstance hands
 * that same object back active, and a further call while it is out yields a different instance.
 */
using NUnit.Framework;
using Pool;
using UnityEngine;

namespace IntegrationTests
{
    public class PoolTest
    {
        private class Piece : PooledObject
        {
        }

        [Test]
        public void ReturnedInstanceIsReused()
        {
            var prefab = new GameObject("Piece").AddComponent<Piece>();

            var first = prefab.GetPooledInstance<Piece>();
            first.ReturnToPool();
            Assert.IsFalse(first.gameObject.activeSelf);

            var second = prefab.GetPooledInstance<Piece>();
            Assert.AreSame(first, second);
            Assert.IsTrue(second.gameObject.activeSelf);
            Assert.AreNotSame(first, prefab.GetPooledInstance<Piece>());
        }
    }
}
