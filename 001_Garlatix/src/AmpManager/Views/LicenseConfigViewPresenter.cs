/*
 * Shows, checks and saves one plugin's license key, kept under HKLM in the 64-bit registry view. A
 * key is judged against the manager's own hash key and its registered company, user name and mail
 * address, all read from AmcRegistPath, while the plugin key lives in a separate plugin subkey.
 * The view model is built in the constructor and refreshed when the service listener reports a
 * license change. Editing LicenseKey marks the presenter modified until Apply, Cancel or a save on
 * leaving clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Garlatix.License;
using Garlatix.Landerex.Service;
using Microsoft.Win32;
using Garlatix.AmpManager.Properties;

namespace Garlatix.AmpManager.Views
{
	public class LicenseConfigViewPresenter :
		BaseViewPresenter, IDisposable
	{
		public static string AmcRegistPath = @"Software\garlatix\AMC Manager";
		public static string RegistryLicenseKey = "LicenseKey";
		public static string RegistryCompany = "Company";
		public static string RegistryUserName = "UserName";
		public static string RegistryMailAddress = "MailAddress";

		/// <summary>
		/// Whether the stored license was valid when the presenter was built; CanLeaveFromWindow
		/// uses it to choose how to ask.
		/// </summary>
		bool _defaultValid;
		LicenseConfigView _view;
		LicenseConfigViewModel _viewModel;
		bool _isModified;
		ServiceEventListener _smpListener;

		#region [BaseViewPresenter member]
		public override string ContentName
		{
			get { return Resources.License_Title; }
		}

		public override BaseView ContentView
		{
			get { return _view; }
		}

		public override bool Modified
		{
			get { return _isModified; }
		}
		#endregion

		public LicenseConfigViewPresenter(Window owner) : base(owner)
		{
			this._smpListener           = ServiceEventListener.Listener;
			this._smpListener.LicenseKeyChanged += OnLicenseKeyChanged;

			this._view                  = new LicenseConfigView();
			this._viewModel             = CreateViewModel();
			this._view.DataContext      = this._viewModel;

			// A missing or invalid license starts as modified, so leaving the window prompts the
			// user to enter one.
			this._isModified            = (ValidateLicense() == false);
			this._defaultValid          = !this._isModified;
		}

		#region [IDispose member]
		public void Dispose()
		{
			this._smpListener.LicenseKeyChanged -= OnLicenseKeyChanged;
			ServiceEventListener.Dispose();
		}
		#endregion

		#region [Service event handler]
		/// <summary>
		/// Refreshes the manager license details shown in the model; the entered LicenseKey is left
		/// untouched, so the modified flag does not change.
		/// </summary>
		void OnLicenseKeyChanged(string path)
		{
			var dic = LoadAmcManagerLicenseInfo();
			bool isExpired;
			if(bool.TryParse(dic["IsExpired"], out isExpired) == false)
			{
				isExpired = false;
			}

			this._viewModel.Company   = dic["Company"];
			this._viewModel.Name      = dic["Name"];
			this._viewModel.Address   = dic["Address"];
			this._viewModel.ExpireDate= dic["ExpireDate"];
			this._viewModel.IsExpired = isExpired;
		}
		#endregion

		#region [Member]
		/// <summary>
		/// Checks the given key, or the stored plugin key when null is passed, and discards the
		/// expiry date.
		/// </summary>
		public static bool ValidateLicense(string enteredKey = null)
		{
			DateTime? expireDate = null;
			return ValidateLicense(enteredKey ?? LoadLicenseKey(), out expireDate);
		}

		static bool ValidateLicense(out DateTime? expireDate)
		{
			return ValidateLicense(LoadLicenseKey(), out expireDate);
		}

		/// <summary>
		/// A key is valid when it parses against the manager's hash key and that hash key parses
		/// against the registered company, user name and mail address. Only the hash key's expiry
		/// days count: 0 means no expiry, and any other value holds until the derived date. A
		/// missing subkey leaves every value null, so the empty check fails.
		/// </summary>
		static bool ValidateLicense(string licenseKey, out DateTime? expireDate)
		{
			expireDate = null;

			string hashKey     = null;
			string company     = null;
			string userName    = null;
			string mailAddress = null;

			using(var hKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using(var subKey = hKey.OpenSubKey(AmcRegistPath))
			{
				hashKey     = subKey?.GetValue(RegistryLicenseKey) as string;
				company     = subKey?.GetValue(RegistryCompany) as string;
				userName    = subKey?.GetValue(RegistryUserName) as string;
				mailAddress = subKey?.GetValue(RegistryMailAddress) as string;
			}

			if (string.IsNullOrEmpty(licenseKey) || string.IsNullOrEmpty(hashKey))
			{
				return false;
			}

			ushort productId;
			ushort versionNo;
			ushort expireDays;
			byte branchNo;
			if (KeyGenerator.Parse(licenseKey, out productId, out versionNo, out expireDays, out branchNo, hashKey) == false)
			{
				return false;
			}

			ushort hashProductId;
			ushort hashVersionNo;
			ushort hashExpireDays;
			byte hashBranchNo;
			if (KeyGenerator.Parse(hashKey, out hashProductId, out hashVersionNo, out hashExpireDays, out hashBranchNo, company, userName, mailAddress))
			{
				if (hashExpireDays == 0)
				{
					return true;
				}

				expireDate = KeyGenerator.GetExpireDateTime(hashExpireDays);
				// Passes when now is at or before the expiry date. expireDate stays set even when
				// this returns false, which lets callers tell an expired key from an invalid one.
				return (DateTime.Now.CompareTo(expireDate) <= 0);
			}
			else
			{
				return false;
			}
		}

		#region [Viewmodel]
		LicenseConfigViewModel CreateViewModel()
		{
			var licenseKey = LoadLicenseKey();
			var dic = LoadAmcManagerLicenseInfo();
			bool isExpired;
			if (bool.TryParse(dic["IsExpired"], out isExpired) == false)
			{
				isExpired = false;
			}

			var model = new LicenseConfigViewModel()
			{
				LicenseKey = licenseKey,
				Company    = dic["Company"],
				Name       = dic["Name"],
				Address    = dic["Address"],
				ExpireDate = dic["ExpireDate"],
				IsExpired  = isExpired,
			};
			// Only a LicenseKey change marks the presenter modified; refreshes of the other fields
			// do not.
			model.PropertyChanged += (s, e) =>
			{
				if(e.PropertyName == nameof(LicenseConfigViewModel.LicenseKey))
				{
					this._isModified = true;
				}
			};

			return model;
		}
		#endregion

		/// <summary>
		/// Reads the plugin key from its own subkey; the result is null when the subkey or value is
		/// absent.
		/// </summary>
		static string LoadLicenseKey()
		{
			using(var hKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var subKey = hKey.OpenSubKey(@"Software\garlatix\AMC Manager\Plugin\{A58D168F-8B11-4663-8AB9-FEB31F9B5A2B}"))
			{
				return subKey?.GetValue(RegistryLicenseKey) as string;
			}
		}

		/// <summary>
		/// Turns an entry equal to the manager's hash key into a plugin key. After the hash key
		/// parses against the registered details, KeyGenerator.Generate gets 729 plus the hash
		/// key's version, expiry days and branch. Returns false with licenseKey null when the entry
		/// differs, a parse fails or generation gives an empty result; expireDate stays null for 0
		/// expiry days. The entry must be non-null, since CompareTo is called on it.
		/// </summary>
		static bool ConvertLicenseKey(string enteredKey, out string licenseKey, out DateTime? expireDate)
		{
			licenseKey = null;
			expireDate = null;

			string hashKey     = null;
			string company     = null;
			string userName    = null;
			string mailAddress = null;

			using (var hKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var subKey = hKey.OpenSubKey(AmcRegistPath))
			{
				hashKey     = subKey?.GetValue(RegistryLicenseKey) as string;
				company     = subKey?.GetValue(RegistryCompany) as string;
				userName    = subKey?.GetValue(RegistryUserName) as string;
				mailAddress = subKey?.GetValue(RegistryMailAddress) as string;
			}

			ushort productId;
			ushort hashVersionNo;
			ushort hashExpireDays;
			byte hashBranchNo;
			if (enteredKey.CompareTo(hashKey) == 0 &&
				KeyGenerator.Parse(hashKey, out productId, out hashVersionNo, out hashExpireDays, out hashBranchNo, company, userName, mailAddress))
			{
				var newKey = KeyGenerator.Generate(729, hashVersionNo, hashExpireDays, hashBranchNo, hashKey);
				if(string.IsNullOrEmpty(newKey) == false)
				{
					licenseKey = newKey;
					
					if(hashExpireDays > 0)
					{
						expireDate = KeyGenerator.GetExpireDateTime(hashExpireDays);
					}
					return true;
				}
			}

			return false;
		}

		static string LoadAmcManagerLicenseKey()
		{
			using (var hKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var subKey = hKey.OpenSubKey(AmcRegistPath))
			{
				return subKey?.GetValue(RegistryLicenseKey) as string;
			}
		}

		/// <summary>
		/// Writes an entered key to the plugin subkey, creating the subkey if needed. An entry
		/// matching the manager's hash key is replaced by the generated plugin key; any other entry
		/// must validate on its own. Failures show an error box and return false without writing.
		/// </summary>
		bool SaveLicenseKey(string licenseKey)
		{
			if (string.IsNullOrEmpty(licenseKey))
			{
				base.ShowErrorMessage(Resources.License_NoEntry);
				return false;
			}

			DateTime? expireDate = null;
			string newKey = null;
			if (ConvertLicenseKey(licenseKey, out newKey, out expireDate))
			{
				licenseKey = newKey;
				// Shows the generated key; this raises the modified flag, which is cleared after
				// the write.
				this._viewModel.LicenseKey = licenseKey;
			}
			else if (ValidateLicense(licenseKey, out expireDate) == false)
			{
				base.ShowErrorMessage(Resources.License_Invalid);
				return false;
			}

			this._viewModel.IsExpired = false;
			// A null expiry date, which comes from 0 expiry days, shows the indefinite text.
			this._viewModel.ExpireDate = (expireDate?.ToShortDateString() ?? Resources.License_Indefinite);

			using(var hKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var subKey = hKey.CreateSubKey(@"Software\garlatix\AMC Manager\Plugin\{A58D168F-8B11-4663-8AB9-FEB31F9B5A2B}"))
			{
				subKey.SetValue(RegistryLicenseKey, licenseKey, RegistryValueKind.String);
			}

			// Cleared last because setting LicenseKey above marks the presenter modified again.
			this._isModified = false;

			return true;
		}

		/// <summary>
		/// Builds display strings for the manager license. Company, Name and Address come straight
		/// from the registry; ExpireDate and IsExpired come from validating the stored plugin key.
		/// IsExpired holds bool.ToString text, which callers parse back.
		/// </summary>
		Dictionary<string, string> LoadAmcManagerLicenseInfo()
		{
			var dic = new Dictionary<string, string>();
			string hashKey     = null;
			string company     = null;
			string userName    = null;
			string mailAddress = null;
			using (var hKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var subKey = hKey.OpenSubKey(AmcRegistPath))
			{
				hashKey     = subKey?.GetValue(RegistryLicenseKey) as string;
				company     = subKey?.GetValue(RegistryCompany) as string;
				userName    = subKey?.GetValue(RegistryUserName) as string;
				mailAddress = subKey?.GetValue(RegistryMailAddress) as string;
			}

			dic.Add("Company", company);
			dic.Add("Name", userName);
			dic.Add("Address", mailAddress);

			DateTime? expireDate = null;
			// Validation is tried only when all four registry values are present.
			if (string.IsNullOrEmpty(hashKey)     == false &&
				string.IsNullOrEmpty(company)     == false &&
				string.IsNullOrEmpty(userName)    == false &&
				string.IsNullOrEmpty(mailAddress) == false)
			{
				if (ValidateLicense(out expireDate))
				{
					dic.Add("ExpireDate", (expireDate?.ToShortDateString() ?? Resources.License_Indefinite));
					dic.Add("IsExpired", false.ToString());
					return dic;
				}
			}

			// A set expiry date means both parses succeeded but the date has passed, so the
			// license reads as expired. Any other failure, including missing values, reads as
			// invalid.
			dic.Add("ExpireDate", (expireDate != null) ? Resources.License_Expried : Resources.License_Invalid);
			dic.Add("IsExpired" , true.ToString());
			return dic;
		}
		#endregion

		#region [Override]
		public override bool Apply()
		{
			return SaveLicenseKey(this._viewModel.LicenseKey);
		}

		/// <summary>
		/// Restores the stored plugin key and only then clears the flag, because restoring
		/// LicenseKey raises it again.
		/// </summary>
		public override void Cancel()
		{
			this._viewModel.LicenseKey = LoadLicenseKey();
			this._isModified = false;
		}

		/// <summary>
		/// With no change, leaving is allowed. If the license was valid at the start, the base
		/// discard prompt applies. Otherwise a Yes/No question asks whether to save the entered
		/// key, and leaving succeeds only if that save does.
		/// </summary>
		public override bool CanLeaveFromWindow()
		{
			if(this._isModified == false)
			{
				return true;
			}
			if (this._defaultValid)
			{
				return base.CanLeaveFromWindow();
			}

			if (ShowConfirmMessage(Resources.License_Confirm, MessageBoxImage.Question) == false)
			{
				return false;
			}

			return SaveLicenseKey(this._viewModel.LicenseKey);
		}
		#endregion
	}
}
