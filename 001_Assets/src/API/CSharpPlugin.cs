using Timber_and_Stone.API.Event;

namespace Timber_and_Stone.API
{
    /// <summary>
    /// A plugin designed to be run on the .NET framework, and specifically written in C#.
    /// </summary>
    public abstract class CSharpPlugin : IPlugin
    {
        /// <summary>
        /// Only subclasses can be created, and all three lifecycle hooks do nothing by default, so
        /// a plugin overrides only the ones it needs.
        /// </summary>
        protected CSharpPlugin()
        {
        }

        /// <see cref="IPlugin.OnLoad"/>
        public virtual void OnLoad()
        {
        }

        /// <see cref="IPlugin.OnEnable"/>
        public virtual void OnEnable()
        {
        }

        /// <see cref="IPlugin.OnDisable"/>
        public virtual void OnDisable()
        {
        }
    }
}
