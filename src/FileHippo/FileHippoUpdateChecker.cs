using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace UpdateBot2.FileHippo
{
    /// <summary>
    /// The program's handle on the FileHippo Update Checker: where it is installed, how to start it,
    /// and its settings in the registry.
    /// </summary>
    class FileHippoUpdateChecker
    {
        #region FIELDS/PROPERTIES

        private const String RegistryKeyPath = @"Software\FileHippo.com\UpdateChecker";

        private Dictionary<String, Object> _values = new Dictionary<String, Object>();
        private Dictionary<String, RegistryValueKind> _kinds = new Dictionary<String, RegistryValueKind>();

        /// <summary>
        /// The checker's executable, under the Program Files folder.
        /// </summary>
        public FileInfo HippoExePath
        {
            get { return new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "FileHippo.com", "UpdateChecker.exe")); }
        }

        /// <summary>
        /// 0 opens the results page in the default browser, 1 runs the command in BrowserString.
        /// </summary>
        public int BrowserMode
        {
            get { return _values.ContainsKey("BrowserMode") ? Convert.ToInt32(_values["BrowserMode"]) : 0; }
            set { setValue("BrowserMode", value, RegistryValueKind.DWord); }
        }

        /// <summary>
        /// The command whose "%1" the checker replaces by its results page URL.
        /// </summary>
        public String BrowserString
        {
            get { return _values.ContainsKey("BrowserString") ? _values["BrowserString"].ToString() : String.Empty; }
            set { setValue("BrowserString", value, RegistryValueKind.String); }
        }

        #endregion FIELDS/PROPERTIES

        #region METHODS

        public bool CheckInstallation()
        {
            return HippoExePath.Exists;
        }

        public void RunInNewProcess()
        {
            Process.Start(HippoExePath.FullName);
        }

        /// <summary>
        /// Reads every value of the checker's registry key.
        /// </summary>
        public void Load()
        {
            _values.Clear();
            _kinds.Clear();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                if (key == null)
                {
                    return;
                }

                foreach (String name in key.GetValueNames())
                {
                    setValue(name, key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name));
                }
            }
        }

        /// <summary>
        /// Writes every loaded value back, so values this program does not change stay as they were.
        /// </summary>
        public void Save()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
            {
                foreach (KeyValuePair<String, Object> value in _values)
                {
                    key.SetValue(value.Key, value.Value, _kinds[value.Key]);
                }
            }
        }

        #endregion METHODS

        #region HELPERS

        private void setValue(String name, Object value, RegistryValueKind kind)
        {
            _values[name] = value;
            _kinds[name] = kind;
        }

        #endregion HELPERS
    }
}
