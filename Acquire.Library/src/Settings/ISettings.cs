namespace Acquire.Library.Settings
{
    /// <summary>
    /// Data of the setting scope type.
    /// </summary>
    public enum SettingScope
    {
        /// <summary>
        /// The any.
        /// </summary>
        Any,
        /// <summary>
        /// The user.
        /// </summary>
        User,
        /// <summary>
        /// The system.
        /// </summary>
        System
    }

    /// <summary>
    /// Settings definition with read/write status.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        bool IsReadOnly { get; }

        /// <summary>
        /// Attempts to get a setting.
        /// </summary>
        /// <typeparam name="T">The type of setting.</typeparam>
        /// <param name="setting">The setting name.</param>
        /// <param name="value">The value of the setting.</param>
        /// <returns><c>true</c> if the setting exists, otherwise <c>false</c></returns>
        bool TryGetSetting<T>(Setting setting, out T value);
        
        /// <summary>
        /// Sets a setting value, if setting already exists then value will be overwritten without warning.
        /// </summary>
        /// <typeparam name="T">The type of setting.</typeparam>
        /// <param name="setting">The setting name.</param>
        /// <param name="value">The value of the settings.</param>
        void SetSetting<T>(Setting setting, T value);

        /// <summary>
        /// Clears a setting if it exists.
        /// </summary>
        /// <param name="setting">The setting name.</param>
        void ClearSetting(Setting setting);

        /// <summary>
        /// Save this instance.
        /// </summary>
        void Save();
    }
}
