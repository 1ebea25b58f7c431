/*
 * Drives the notification settings page. It builds one row for each notify event type from three
 * fixed tables, overlays the enabled flags and thresholds stored as a binary registry value, and
 * binds the rows and the log-keeping options to the view. Any edit to a row or to the view model
 * marks the page modified. Apply validates, writes the registry, then asks the service pipe
 * controller to reload; if that call fails, the notification rows are rewritten from the snapshot
 * taken at the last load. Cancel drops edits by rebuilding the view model from the registry, and
 * the converters at the end turn types and levels into resource strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Garlatix.Landerex;
using Garlatix.Landerex.Service;

namespace Garlatix.AmpManager.Views
{
    public class NotifyConfigViewPresenter : BaseViewPresenter, IDisposable
    {


        /// <summary>
        /// Registry key under HKLM in the 64-bit view that holds the notify blob and the two log
        /// options. Reads and writes share these value names, so renaming one leaves values already
        /// written under the old name unread.
        /// </summary>
        private const string RegistryPath = @"Software\garlatix\Sxsmp Service\Plus";
        private const string RegistryNotify = "Notify";
        private const string RegistrySaveDays = "SaveDyas";
        private const string RegistrySaveLog = "SaveLog";

        private NotifyConfigView _view;
        private NotifyConfigViewModel _viewModel;

        /// <summary>
        /// Set by any property change on the view model or a row, and cleared after each load and
        /// after a successful Apply.
        /// </summary>
        private bool _modified;
        /// <summary>
        /// Used to tell the service that the plus settings changed, both after a first-time default
        /// write and after Apply.
        /// </summary>
        private ServicePipeController _smpController;

        /// <summary>
        /// Rows as last loaded or applied. Apply writes these back when the service cannot be told
        /// about the new settings.
        /// </summary>
        private List<NotifyItemViewModel> _oldSettings;

        public override string ContentName
        {
            get { return Properties.Resources.Notify_Title; }
        }

        public override BaseView ContentView
        {
            get { return _view; }
        }

        public override bool Modified
        {
            get { return _modified; }
        }

        /// <summary>
        /// Every event type with its severity. The Join in both load and save walks this table in
        /// its enumeration order, and that order decides which 8-byte slot of the stored blob
        /// belongs to which event, so entries can't be reordered or inserted without shifting
        /// stored data onto other events.
        /// </summary>
        private Dictionary<NotifyEventType, NotifyEventLevel> NotifyEventMap = new Dictionary<NotifyEventType, NotifyEventLevel>()
        {
            {NotifyEventType.DeviceNotFound , NotifyEventLevel.Alart},
            {NotifyEventType.NoiseFloorOver , NotifyEventLevel.Alart},
            {NotifyEventType.CrcErrorOccured , NotifyEventLevel.Alart},
            {NotifyEventType.HighCpuUtilization , NotifyEventLevel.Alart},
            {NotifyEventType.ExcessiveCommunication , NotifyEventLevel.Alart},
            {NotifyEventType.TooManyStations , NotifyEventLevel.Alart},
            {NotifyEventType.DetectDfsMove , NotifyEventLevel.Warn},
            {NotifyEventType.DetectOpenAp , NotifyEventLevel.Warn},
            {NotifyEventType.FirmwareChanged , NotifyEventLevel.Warn},
            {NotifyEventType.SettingChanged , NotifyEventLevel.Warn},
            {NotifyEventType.SettingDefaulted , NotifyEventLevel.Warn},
            {NotifyEventType.DeviceFirstDetected , NotifyEventLevel.Info},
        };


        /// <summary>
        /// For each event: whether its row carries an editable threshold, and that threshold's
        /// default. A type missing here drops out of the Join and is neither shown nor stored.
        /// </summary>
        private Dictionary<NotifyEventType, Tuple<bool, int>> NotifyUseThresholdMap = new Dictionary<NotifyEventType, Tuple<bool, int>>()
        {
            { NotifyEventType.DeviceNotFound,           Tuple.Create(false, 0) },
            { NotifyEventType.NoiseFloorOver,           Tuple.Create(true, 25) },
            { NotifyEventType.CrcErrorOccured,          Tuple.Create(true, 60) },
            { NotifyEventType.HighCpuUtilization,       Tuple.Create(true, 90) },
            { NotifyEventType.ExcessiveCommunication,   Tuple.Create(true, 60) },
            { NotifyEventType.TooManyStations,          Tuple.Create(true, 41) },
            { NotifyEventType.DetectDfsMove,            Tuple.Create(false, 0) },
            { NotifyEventType.DetectOpenAp,             Tuple.Create(false, 0) },
            { NotifyEventType.FirmwareChanged,          Tuple.Create(false, 0) },
            { NotifyEventType.SettingChanged,           Tuple.Create(false, 0) },
            { NotifyEventType.SettingDefaulted,         Tuple.Create(false, 0) },
            { NotifyEventType.DeviceFirstDetected,      Tuple.Create(false, 0) },
        };


        /// <summary>
        /// Inclusive bounds that ValidateConditions checks, for enabled rows only; types absent
        /// here are never range checked. Example: TooManyStations at 4 is rejected and at 5
        /// accepted.
        /// </summary>
        private Dictionary<NotifyEventType, Tuple<int, int>> NotifyThresholdRange = new Dictionary<NotifyEventType, Tuple<int, int>>()
        {
            { NotifyEventType.NoiseFloorOver,           Tuple.Create(10, 100) },
            { NotifyEventType.CrcErrorOccured,          Tuple.Create(10, 100) },
            { NotifyEventType.HighCpuUtilization,       Tuple.Create(10, 100) },
            { NotifyEventType.ExcessiveCommunication,   Tuple.Create(10, 100) },
            { NotifyEventType.TooManyStations,          Tuple.Create( 5, 100) },
        };



        /// <summary>
        /// The view must exist before its DataContext is set. _oldSettings is loaded last as a
        /// separate set of row objects, kept to restore on a failed Apply.
        /// </summary>
        public NotifyConfigViewPresenter(Window owner)
            : base(owner)
        {
            _modified = false;
            _smpController = new ServicePipeController();
            _view = CreateView();
            _viewModel = CreateViewModel();
            _view.DataContext = _viewModel;
            _oldSettings = LoadNotifySettings();
        }

        public void Dispose()
        {
            _smpController = null;
        }

        /// <summary>
        /// Shared handler for the view model and every row. Any change marks the page modified, and
        /// IsEnabled changes also ask the view model to refresh its check state. While the first
        /// view model is still being built, _viewModel is null, which the null check covers.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            _modified = true;
            if (args.PropertyName == "IsEnabled")
            {
                _viewModel?.UpdateCheckStatus();
            }
        }
        /// <summary>
        /// Builds default rows, then overlays the stored blob. Handlers are hooked before the
        /// stored values are applied, so those assignments set _modified, and the reset before
        /// return undoes that. NoiseFloorOver and DetectDfsMove are read and then removed, so the
        /// page never shows them; saving writes them back at their defaults.
        /// </summary>
        private List<NotifyItemViewModel> LoadNotifySettings()
        {
            var list = NotifyEventMap.Join(NotifyUseThresholdMap,
                    e => e.Key,
                    t => t.Key,
                    (e, t) =>
                    {
                        return t.Value.Item1
                                ? new NotifyItemViewModel(e.Key, e.Value, t.Value.Item2)
                                : new NotifyItemViewModel(e.Key, e.Value);
                    }).ToList();
            // Rows start enabled, so with no stored blob every notification is on.
            list.ForEach((model) =>
            {
                model.IsEnabled = true;
                model.PropertyChanged += OnPropertyChanged;
            });



            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var subKey = baseKey.OpenSubKey(RegistryPath))
            {
                // Null when the key or the value does not exist.
                var value = (byte[])subKey?.GetValue(RegistryNotify);
                if (value == null)
                {
                    // Writes the 12 default slots (96 bytes) and tells the service. value stays
                    // null, so the loop below reads nothing and the defaults remain.
                    SaveNotifySettings(null);
                    _smpController.NotifyChangePlusSettings();
                }

                // One slot is a 4-byte enabled flag plus a 4-byte threshold. A 96-byte value gives
                // 12 slots. Leftover bytes are ignored, and rows past a short or missing blob keep
                // their defaults.
                var itemCount = ((value?.Length ?? 0) / 8);
                for (int i = 0; i < itemCount && i < list.Count; i++)
                {
                    var status = BitConverter.ToInt32(value, i * 8);
                    var threshold = BitConverter.ToInt32(value, i * 8 + 4);
                    // Any nonzero flag counts as enabled.
                    list[i].IsEnabled = (status != 0);
                    // Rows without a threshold ignore the stored number and keep 0.
                    if (list[i].HasThreshold)
                    {
                        list[i].Threadhold = threshold;
                    }
                }
            }
            // Removed only after reading, because slot positions count these rows too; removing
            // them first would move every later row onto the wrong slot.
            var noiseFloor = list.FirstOrDefault((model) => (model.Type == NotifyEventType.NoiseFloorOver));
            if (noiseFloor != null)
            {
                list.Remove(noiseFloor);
            }
            var dfsMove = list.FirstOrDefault((model) => (model.Type == NotifyEventType.DetectDfsMove));
            if (dfsMove != null)
            {
                list.Remove(dfsMove);
            }

            _modified = false;
            return list;
        }


        /// <summary>
        /// Returns (save-log flag, days to keep), defaulting to off and 30. Both values must be
        /// stored as DWORDs, since they are cast to int.
        /// </summary>
        private Tuple<bool, int> LoadLogSettings()
        {
            var enabled = false;
            var days = 30;

            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var subKey = baseKey.OpenSubKey(RegistryPath))
            {
                // A missing value keeps its default.
                enabled = ((int)(subKey?.GetValue(RegistrySaveLog) ?? 0) != 0);
                days = (int)(subKey?.GetValue(RegistrySaveDays) ?? days);
            }

            return new Tuple<bool, int>(enabled, days);
        }


        /// <summary>
        /// Serializes rows to the blob in table order. A null list, or a list lacking some types
        /// such as the two hidden ones, gives defaults for the missing rows, and duplicate types
        /// make ToDictionary throw ArgumentException. Returns false only when the first key can't
        /// be opened or created. DeviceNotFound's flag is also mirrored as a DWORD under a second
        /// key.
        /// </summary>
        private bool SaveNotifySettings(List<NotifyItemViewModel> list)
        {
            // The loop overwrites this with DeviceNotFound's enabled flag, since that type is in
            // both tables.
            int status = 1;

            var settingList = list?.ToDictionary(e => e.Type);
            var saveList = NotifyEventMap.Join(NotifyUseThresholdMap,
                     e => e.Key,
                     t => t.Key,
                     (e, t) =>
                     {
                         return t.Value.Item1
                                 ? new NotifyItemViewModel(e.Key, e.Value, t.Value.Item2)
                                 : new NotifyItemViewModel(e.Key, e.Value);
                     }).ToList();

            if (settingList != null)
            {
                saveList.ForEach((model) =>
                {
                    if (settingList.ContainsKey(model.Type))
                    {
                        model.IsEnabled = settingList[model.Type].IsEnabled;
                        model.Threadhold = settingList[model.Type].Threadhold;
                    }

                });
            }

            // Row i puts its flag as an Int32 of 1 or 0 at byte 8i and its threshold at 8i+4, in
            // BitConverter's machine byte order. Twelve rows give 96 bytes, and rows without a
            // threshold store 0.
            Byte[] bytes = new Byte[saveList.Count * 8];
            for (int i = 0; i < saveList.Count; i++)
            {
                Array.Copy(BitConverter.GetBytes(saveList[i].IsEnabled ? 1 : 0), 0, bytes, i * 8, 4);
                Array.Copy(BitConverter.GetBytes(saveList[i].Threadhold), 0, bytes, i * 8 + 4, 4);

                if (saveList[i].Type == NotifyEventType.DeviceNotFound)
                {
                    status = saveList[i].IsEnabled ? 1 : 0;
                }
            }

            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            {
                if (baseKey == null)
                {
                    return false;
                }

                using (var subKey = baseKey.CreateSubKey(RegistryPath))
                {
                    if (subKey == null)
                    {
                        return false;
                    }
                    subKey.SetValue(RegistryNotify, bytes, Microsoft.Win32.RegistryValueKind.Binary);
                    subKey.Close();
                }
            }

            // A separate key from RegistryPath; only the DeviceNotFound flag goes here.
            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var subKey = baseKey.CreateSubKey(@"SOFTWARE\garlatix\AMC Manager Service"))
            {
                subKey.SetValue("NotifyNotFound", status, Microsoft.Win32.RegistryValueKind.DWord);
            }
            return true;
        }

        /// <summary>
        /// Writes the two log options as DWORDs and returns false only when the key can't be opened
        /// or created. It does no range check; Apply validates the days first when logging is on.
        /// </summary>
        private bool SaveLogSettings(bool doSaveLog, int days)
        {
            using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var subKey = baseKey?.CreateSubKey(RegistryPath))
            {
                if (subKey == null)
                {
                    return false;
                }
                subKey.SetValue(RegistrySaveLog, doSaveLog ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                subKey.SetValue(RegistrySaveDays, days, Microsoft.Win32.RegistryValueKind.DWord);
            }
            return true;
        }

        /// <summary>
        /// Used by the constructor and by Cancel. PropertyChanged is hooked after the initializer
        /// sets DoSaveLog and SaveDays, so loading them does not mark the page modified.
        /// </summary>
        private NotifyConfigViewModel CreateViewModel()
        {
            var list = LoadNotifySettings();
            var logSettings = LoadLogSettings();
            bool enableSaveLog = logSettings.Item1;
            int saveDays = logSettings.Item2;


            NotifyConfigViewModel viewModel = new NotifyConfigViewModel(list)
            {
                NumericUpDown = new RelayCommand(OnNumericUpDownClick, CanClickNumericUpDown),
                DoSaveLog = enableSaveLog,
                SaveDays = saveDays,
            };

            viewModel.SetValidator(nameof(viewModel.SaveDays), ValidateSaveDays);
            viewModel.PropertyChanged += OnPropertyChanged;

            return viewModel;
        }
        /// <summary>
        /// Throws ArgumentException outside 5 to 365 inclusive, and Apply catches that type.
        /// Example: 4 and 366 fail, 5 and 365 pass. value must be a boxed int or the cast throws.
        /// </summary>
        private void ValidateSaveDays(object value)
        {
            var days = (int)value;
            if (days < 5 || days > 365)
            {
                throw new ArgumentException(string.Format("SaveDays {0} is out of 5 to 365", days));
            }
        }


        /// <summary>
        /// Stops at the first enabled row outside its range, shows a message with that row's
        /// display name and bounds, and returns false. Disabled rows pass whatever their threshold.
        /// </summary>
        private bool ValidateConditions(List<NotifyItemViewModel> items)
        {
            // Called directly with null target type, parameter and culture, which its Convert does
            // not use.
            NotifyTypeStringConverter typeConverter = new NotifyTypeStringConverter();

            foreach (var item in items)
            {
                if (NotifyThresholdRange.ContainsKey(item.Type) && item.IsEnabled)
                {
                    var range = NotifyThresholdRange[item.Type];
                    if (item.Threadhold < range.Item1 || item.Threadhold > range.Item2)
                    {
                        String message = String.Format(Properties.Resources.Notify_Message_RangeError, typeConverter.Convert(item.Type, null, null, null), range.Item1, range.Item2);
                        ShowErrorMessage(message);
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Steps SaveDays by one and ignores any other argument. It checks no bounds itself;
        /// CanClickNumericUpDown turns the buttons off at the limits.
        /// </summary>
        private void OnNumericUpDownClick(Object arg)
        {
            var para = arg as string;
            if (string.IsNullOrEmpty(para)) return;
            switch (para)
            {
                case "Up":
                    _viewModel.SaveDays += 1;
                    break;

                case "Down":
                    _viewModel.SaveDays -= 1;
                    break;
            }
        }

        /// <summary>
        /// Uses the same bounds as ValidateSaveDays: Up is allowed below 365 and Down above 5, so
        /// from 364 one Up reaches 365 and Up then turns off.
        /// </summary>
        private bool CanClickNumericUpDown(Object arg)
        {
            var para = arg as string;
            if (string.IsNullOrEmpty(para)) return false;
            switch (para)
            {
                case "Up": return (_viewModel.SaveDays < 365);
                case "Down": return (_viewModel.SaveDays > 5);
            }
            return false;
        }


        private NotifyConfigView CreateView()
        {
            return new NotifyConfigView();
        }

        #region Override Methods


        /// <summary>
        /// Runs in this order: the days check (only when logging is on), the row range check, the
        /// notify write, the log write, then the service call. &amp;&amp; skips the log write when
        /// the notify write fails. If the service call fails, only the notify blob is rewritten
        /// from _oldSettings. On success, modified is cleared and a fresh snapshot is taken. An
        /// ArgumentException from validation or saving is logged and shown, and the method returns
        /// false.
        /// </summary>
        override public bool Apply()
        {
            try
            {
                if (_viewModel.DoSaveLog)
                {
                    ValidateSaveDays(_viewModel.SaveDays);
                }
                var list = _viewModel.Items.ToList();
                if (!ValidateConditions(list))
                {
                    return false;
                }

                bool result = SaveNotifySettings(list) && SaveLogSettings(_viewModel.DoSaveLog, _viewModel.SaveDays);
                if (!result)
                {
                    ShowErrorMessage(Properties.Resources.Notify_SaveFail);
                }
                else if (!_smpController.NotifyChangePlusSettings())
                {
                    ShowErrorMessage(Properties.Resources.Notify_Error_SXSMP);
                    SaveNotifySettings(_oldSettings);
                    result = false;
                }
                else
                {
                    _modified = false;
                    _oldSettings = LoadNotifySettings();
                }
                return result;
            }
            catch (ArgumentException e)
            {
                DebugLog.Output("Notify Save Error:{0}", e.Message);
                ShowErrorMessage(Properties.Resources.Notify_SaveFail);
            }

            return false;
        }

        /// <summary>
        /// The new view model is built and bound before the old handlers are removed, and loading
        /// it also clears _modified. The All lambda returns true so every item is visited;
        /// returning false would stop early.
        /// </summary>
        override public void Cancel()
        {
            var current = _viewModel;
            _viewModel = CreateViewModel();
            _view.DataContext = _viewModel;

            current.PropertyChanged -= OnPropertyChanged;
            current.Items.All((model) =>
            {
                model.PropertyChanged -= OnPropertyChanged;
                return true;
            });

        }
        #endregion

    }


    #region Value Converter
    /// <summary>
    /// One-way converter from event type to localized name; unlisted values give an empty string.
    /// The cast throws if value is not a NotifyEventType, and ConvertBack throws, so bindings must
    /// be one way.
    /// </summary>
    public class NotifyTypeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((NotifyEventType)value)
            {
                case NotifyEventType.DeviceNotFound: return Properties.Resources.Notify_DeviceNotFound;
                case NotifyEventType.NoiseFloorOver: return Properties.Resources.Notify_NoiseFloorOver;
                case NotifyEventType.CrcErrorOccured: return Properties.Resources.Notify_CrcErrorOccured;
                case NotifyEventType.HighCpuUtilization: return Properties.Resources.Notify_HighCpuUtilization;
                case NotifyEventType.TooManyStations: return Properties.Resources.Notify_TooManyStations;
                case NotifyEventType.ExcessiveCommunication: return Properties.Resources.Notify_ExcessiveCommunication;
                case NotifyEventType.DetectDfsMove: return Properties.Resources.Notify_DetectDfsMove;
                case NotifyEventType.DetectOpenAp: return Properties.Resources.Notify_DetectOpenAp;
                case NotifyEventType.FirmwareChanged: return Properties.Resources.Notify_FirmwareChanged;
                case NotifyEventType.SettingChanged: return Properties.Resources.Notify_SettingChanged;
                case NotifyEventType.SettingDefaulted: return Properties.Resources.Notify_SettingDefaulted;
                case NotifyEventType.DeviceFirstDetected: return Properties.Resources.Notify_DeviceFirstDetected;
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Gives unit labels only for the five threshold types and an empty string for the rest.
    /// </summary>
    public class NotifyConditionUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((NotifyEventType)value)
            {
                case NotifyEventType.NoiseFloorOver: return Properties.Resources.Notify_Unit_NoiseFloorOver;
                case NotifyEventType.CrcErrorOccured: return Properties.Resources.Notify_Unit_CrcErrorOccured;
                case NotifyEventType.HighCpuUtilization: return Properties.Resources.Notify_Unit_HighCpuUtilization;
                case NotifyEventType.ExcessiveCommunication: return Properties.Resources.Notify_Unit_ExcessiveCommunication;
                case NotifyEventType.TooManyStations: return Properties.Resources.Notify_Unit_TooManyStations;
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }




    /// <summary>
    /// Maps the three levels to labels; any other value gives an empty string.
    /// </summary>
    public class NotifyLevelStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((NotifyEventLevel)value)
            {
                case NotifyEventLevel.Alart: return Properties.Resources.Notify_Level_Alart;
                case NotifyEventLevel.Warn: return Properties.Resources.Notify_Level_Warn;
                case NotifyEventLevel.Info: return Properties.Resources.Notify_Level_Info;
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #endregion
}
