/*
 * Base for the land generator window's steps: setGenerator stores the window and the shared
 * generator, then calls load so the step can read them.
 */
using UnityEngine;

namespace Parkitect.UI {
    public abstract class TerrainGeneratorStep : MonoBehaviour {
        protected TerrainGenerator generator;
        protected LandGeneratorWindow window;

        protected abstract void load();
        /// <summary>
        /// Returns true when the saved values differ from those already on the generator.
        /// </summary>
        public abstract bool save();
        public abstract void setInteractive(bool value);

        public virtual void setGenerator(LandGeneratorWindow window, TerrainGenerator generator) {
            this.window = window;
            this.generator = generator;
            load();
        }
    }
}
