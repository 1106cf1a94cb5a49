using CalsaRen.Common.Services;
using CalsaRen.Plugin.Interfaces;

namespace CalsaRen.Common.ViewModels
{
    /// <summary>
    /// A view model whose Entity is kept in the plugin's settings under the entity's type name:
    /// read when it is created, saved when it is disposed.
    /// </summary>
    public abstract class SavesSettingsViewModel<T> : ViewModelBase where T : new()
    {
        protected SavesSettingsViewModel(string displayName, IModifySimHub plugin, HidDeviceViewModel hid)
            : base(displayName, plugin, hid)
        {
            Entity = plugin.ReadSettings(typeof(T).Name, () => new T());
        }

        public T Entity { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Plugin.SaveSettings(typeof(T).Name, Entity);
            }
            base.Dispose(disposing);
        }
    }
}
