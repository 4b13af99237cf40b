using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// A piece of interface that shows one object. Binding a new object unbinds the old one first,
    /// and a destroyed entry unbinds too, so subclasses drop their handlers in unbind.
    /// </summary>
    public class UIEntry<T> : MonoBehaviour
    {
        protected T entryObject;

        private bool bound;

        public virtual void setObject(T entryObject)
        {
            if (bound)
                unbind();
            this.entryObject = entryObject;
            bound = true;
        }

        public T getObject()
        {
            return entryObject;
        }

        /// <summary>
        /// Runs while entryObject still holds the old object.
        /// </summary>
        protected virtual void unbind()
        {
            bound = false;
        }

        protected virtual void OnDestroy()
        {
            if (bound)
                unbind();
        }
    }
}
