/*
 * Factory with one input tile whose production uses the inherited Produce behaviour.
 */
using ZenleVia.PlanetFactory.Databases;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ProcessingFactory : Factory
    {
        public override int InputTileCount => 1;

        protected override void Produce()
        {
            base.Produce();
        }
    }
}
