/*
 * View model for mail settings: sender address and name, logon account and password, server, port,
 * encryption choice and timeout. Port and timeout are ints exposed both as text for editing and as
 * numbers, with -1 marking empty or non-numeric text. The encryption choice is an index into
 * EncryptList and can also be read or set as an EncryptType. Setters raise PropertyChanged only on
 * a real change, except where noted.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Garlatix.Plus.UI;
using Garlatix.AmpManager.Properties;

namespace Garlatix.AmpManager.Views
{
	public class MailConfigViewModel : ViewModel
	{
		string _userAddress;
		string _userName;
		string _logonAccount;
		string _logonPassword;
		string _serverAddress;
		int _portNumber;
		List<EncryptTypeModel> _encryptList;
		int _timeout;
		int _selectedIndex;

		public string UserAddress
		{
			get { return this._userAddress; }
			set
			{
				// Validate runs on each new address before the change is announced.
				if (this._userAddress != value)
				{
					this._userAddress = value;
					this.Validate(value, nameof(MailConfigViewModel.UserAddress));
					this.OnPropertyChanged(nameof(MailConfigViewModel.UserAddress));
				}
			}
		}

		public string UserName
		{
			get { return this._userName; }
			set
			{
				if (this._userName != value)
				{
					this._userName = value;
					this.OnPropertyChanged(nameof(MailConfigViewModel.UserName));
				}
			}
		}

		public string LogonAccount
		{
			get { return this._logonAccount; }
			set
			{
				if (this._logonAccount != value)
				{
					this._logonAccount = value;
					this.OnPropertyChanged(nameof(MailConfigViewModel.LogonAccount));
				}
			}
		}
		
		public string LogonPassword
		{
			get { return this._logonPassword; }
			set
			{
				if (this._logonPassword != value)
				{
					this._logonPassword = value;
					this.OnPropertyChanged(nameof(MailConfigViewModel.LogonPassword));
				}
			}
		}

		public string ServerAddress
		{
			get { return this._serverAddress; }
			set
			{
				if (this._serverAddress != value)
				{
					this._serverAddress = value;
					this.OnPropertyChanged(nameof(MailConfigViewModel.ServerAddress));
				}
			}
		}

		/// <summary>
		/// Text form of the port, where a negative value shows as empty. Text that parses, such as
		/// "25", stores 25 and is validated. Empty or non-numeric text, such as "abc", stores -1,
		/// skips validation and reads back as empty.
		/// </summary>
		public string PortNumber
		{
			get 
			{
				if(this._portNumber < 0)
				{
					return string.Empty;
				}

				return this._portNumber.ToString();
			}
			set
			{
				int newValue;
				if (string.IsNullOrEmpty(value) == false &&
					int.TryParse(value, out newValue))
				{
					this.PortNumberValue = newValue;
					this.Validate(newValue, nameof(MailConfigViewModel.PortNumber));
				}
				else
				{
					this.PortNumberValue = -1;
				}
			}
		}

		public int PortNumberValue
		{
			get { return this._portNumber; }
			set
			{
				if (this._portNumber != value)
				{
					this._portNumber = value;
					// Both names are raised so bindings on the text and on the number both
					// refresh.
					this.OnPropertyChanged(nameof(MailConfigViewModel.PortNumberValue));
					this.OnPropertyChanged(nameof(MailConfigViewModel.PortNumber));
				}
			}
		}

		public List<EncryptTypeModel> EncryptList
		{
			get { return this._encryptList; }
			// A new list selects its first entry, or nothing when the list is null or empty. The
			// index field is set directly, so SelectedIndex is raised here as well.
			set
			{
				if (this._encryptList != value)
				{
					this._encryptList = value;
					if (this._encryptList != null && this._encryptList.Count > 0)
					{
						this._selectedIndex = 0;
					}
					else
					{
						this._selectedIndex = -1;
					}

					this.OnPropertyChanged(nameof(MailConfigViewModel.EncryptList));
					this.OnPropertyChanged(nameof(MailConfigViewModel.SelectedIndex));
				}
			}

		}

		public int SelectedIndex
		{
			get { return this._selectedIndex; }
			set
			{
				if (this._selectedIndex != value)
				{
					this._selectedIndex = value;
					this.OnPropertyChanged(nameof(MailConfigViewModel.SelectedIndex));
				}
			}
		}

		public EncryptType? SelectedType
		{
			get
			{
				// A negative index means no selection and yields null.
				if(this._selectedIndex < 0)
				{
					return null;
				}

				return this._encryptList[this._selectedIndex].Value;
			}
			set
			{
				// A null value or null list clears the selection, and a type not found in the list
				// gets -1 from FindIndex. SelectedIndex is raised even when it did not change.
				if(value == null || this._encryptList == null)
				{
					this._selectedIndex = -1;
				}
				else
				{
					this._selectedIndex = this._encryptList.FindIndex(model => model.Value == value.Value);
				}

				this.OnPropertyChanged(nameof(MailConfigViewModel.SelectedIndex));
			}
		}

		/// <summary>
		/// Uses the same text-to-number handling as PortNumber, with -1 for empty or non-numeric
		/// text.
		/// </summary>
		public string Timeout
		{
			get
			{
				if (this._timeout < 0)
				{
					return string.Empty;
				}

				return this._timeout.ToString();
			}
			set
			{
				int newValue;
				if (string.IsNullOrEmpty(value) == false &&
					int.TryParse(value, out newValue))
				{
					this.TimeoutValue = newValue;
					this.Validate(newValue, nameof(MailConfigViewModel.Timeout));
				}
				else
				{
					this.TimeoutValue = -1;
				}
			}
		}

		public int TimeoutValue
		{
			get { return this._timeout; }
			set
			{
				if (this._timeout != value)
				{
					this._timeout = value;
					this.OnPropertyChanged(nameof(MailConfigViewModel.TimeoutValue));
					this.OnPropertyChanged(nameof(MailConfigViewModel.Timeout));
				}
			}
		}
		
		public ICommand NumericUpDown { get; set; }
		public ICommand TestMailCommand { get; set; }
	}

	public class EncryptTypeModel : ComboBoxItem<EncryptType>
	{
		public EncryptTypeModel(EncryptType type) : base(type)
		{ }

		/// <summary>
		/// Gives display text from resources for None and TLS; any other value has no text.
		/// </summary>
		protected override string GetText(EncryptType value)
		{
			switch (value)
			{
				case EncryptType.None:
					return Resources.Encrypt_None;
				case EncryptType.TLS:
					return Resources.Encrypt_TLS;
				default:
					return null;
			}
		}
	}
}
