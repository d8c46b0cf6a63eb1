/*
 * Plugin lifecycle hooks for loading, enabling and disabling.
 */
namespace Timber_and_Stone.API {
    public interface IPlugin {
        void OnLoad();
        void OnEnable();
        void OnDisable();
    }
}
