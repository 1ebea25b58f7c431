using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Garlatix.AmpManager.Properties;

namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// UserConfigViewPresenter class definition
    /// ユーザー設定画面のPresenter
    /// </summary>
    public class UserConfigViewPresenter : BaseViewPresenter, IDisposable
    {
        /// <summary> レジストリキー：メール送信設定：本体 </summary>
        private const string REGISTRY_PATH_MAIL = @"SOFTWARE\garlatix\AMC Manager Service\Mail";
        /// <summary> レジストリキー：メール送信設定：送信先アドレス </summary>
        private const string KEY_ADDRESS = "MailEachToAddress";

        /// <summary>
        /// User Config View
        /// View
        /// </summary>
        private UserConfigView _view;

        /// <summary>
        /// User Config ViewModel
        /// ViewModel
        /// </summary>
        private UserConfigViewModel _viewModel;

        /// <summary>
        /// User Manager
        /// AMC User Manager
        /// </summary>
        private UserManager _manager;

        /// <summary>
        /// Titlen Content
        /// コンテンツ名
        /// </summary>
        public override string ContentName
        {
            get
            {
                return Resources.User_Title;
            }
        }

        /// <summary>
        /// Title Content View
        /// コンテンツビュー
        /// </summary>
        public override BaseView ContentView
        {
            get
            {
                return _view;
            }
        }

        /// <summary>
        /// Modified Flag
        /// 変更フラグ
        /// </summary>
        public override bool Modified
        {
            get
            {
                // Reports the manager's pending changes, and false once Dispose has cleared the
                // manager.
                return _manager?.HasChanged ?? false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">Parent Window <see cref="Window"/></param>
        public UserConfigViewPresenter(Window owner)
            : base(owner)
        {
            // Create User Manager
            _manager = new UserManager();

            //Create View
            _view = new UserConfigView();

            //Create ViewModel and Set
            _viewModel = CreateViewModel();

            _view.DataContext = _viewModel;

            // Update User List
            UpdateUserList();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            _manager?.Dispose();
            _manager = null;
        }

        /// <summary>
        /// Update User Infomation List
        /// ユーザ情報リストの更新
        /// </summary>
        private void UpdateUserList()
        {
            // The list is cleared first, so a null result from the manager leaves the list empty.
            var users = _manager.GetUsers();
            _viewModel.ClearUserList();
            if (users != null)
            {
                // Rows are added in UserId order, and the grid's SortDescriptions then reorder the
                // view.
                users.Sort((m1, m2) =>
                {
                    return m1.UserId.CompareTo(m2.UserId);
                });
 
                users.ForEach(u => _viewModel.AddUserInfo(u));
            }
        }

        #region Event Listener
        /// <summary>
        /// Event of add button click
        /// 追加ボタンクリック時のイベント
        /// </summary>
        private void OnAddButtonClick()
        {
            // Show User Add Window
            var userDialog = new UserDialogPresenter(_manager);
            userDialog.ShowDialog(Owner);
            // A row is added only when the dialog was confirmed.
            if (userDialog.DialogResult == true)
            {
                // Reflect Updated User Infomation
                _viewModel.AddUserInfo(userDialog.ResultUserInfo);
            }
        }

        /// <summary>
        /// Edit button click event
        /// 編集ボタンクリック時のイベント
        /// </summary>
        /// <param name="userInfo">Select User</param>
        private void OnEditButtonClick(UserInfoViewModel userInfo)
        {
            // Show User Edit Window
            var userDialog = new UserDialogPresenter(_manager, userInfo);
            // No row is added or removed after editing; the grid keeps showing the object that was
            // passed to the dialog.
            userDialog.ShowDialog(Owner);
        }

        /// <summary>
        /// Delete button click event
        /// 削除ボタンクリック時のイベント
        /// </summary>
        /// <param name="userInfo">Select User</param>
        private void OnDeleteButtonClick(UserInfoViewModel userInfo)
        {
            // Show Confirm message
            if (ShowConfirmMessage(
                string.Format(Resources.User_DeleteConfirm, userInfo.UserName),
                MessageBoxImage.Question)
                )
            {
                // Delete the Selected User Info
                _manager.RemoveUser(userInfo);

                // The removal stays pending in the manager until Apply commits it or Cancel
                // discards it.
                _viewModel.RemoveUserInfo(userInfo);
            }
        }
        #endregion

        /// <summary>
        /// ViewModelの生成
        /// </summary>
        /// <returns>ViewModel</returns>
        private UserConfigViewModel CreateViewModel()
        {
            // Edit and Delete are enabled only when their parameter, the selected row, is a
            // UserInfoViewModel. The list starts sorted ascending on column 0.
            return new UserConfigViewModel
            {
                AddButton = new RelayCommand(o => OnAddButtonClick()),
                EditButton = new RelayCommand(
                    o => OnEditButtonClick(o as UserInfoViewModel), o => (o is UserInfoViewModel)),
                DeleteButton = new RelayCommand(
                    o => OnDeleteButtonClick(o as UserInfoViewModel), o => (o is UserInfoViewModel)),
                UserListSortColumn = 0,
                UserListSortDirection = System.ComponentModel.ListSortDirection.Ascending,
            };
        }
        
        /// <summary>
        /// メール送信の送信先アドレスをレジストリに上書きする
        /// </summary>
        /// <returns>成功：true、失敗：false</returns>
        private bool WriteTargetAddress()
        {
            //ユーザ登録情報をすべて取得する
            var users = _manager.GetUsers();

            //ユーザ情報が取得できない場合は処理終了
            if (users == null)
            {
                DebugLog.Output("Cannot Get Users");
                return false;
            }

            //ユーザに登録されているメールアドレスを取得　※アラート通知の送信先を取得するため重複することは無い
            var activeUsers = users.Where(user => user.UseMail);
            string addressList = null;
            if(activeUsers.Count() == 0)
            {
                addressList = string.Empty;
            }
            else
            {
                // The UserId of each user with mail enabled is used as an address; for example
                // users "u1" and "u2" give "u1;u2". When no user has mail enabled the value
                // becomes an empty string, which replaces any earlier list.
                addressList = string.Join(";", activeUsers.Select(user => user.UserId));
            }

            try
            {
                // The 64-bit registry view is opened explicitly, so a 32-bit process writes the
                // same key the 64-bit view shows.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // CreateSubKey opens the key or creates it. Writing under HKLM needs
                    // administrative rights; any exception here is logged and returns false.
                    using (RegistryKey targetAddressKey = baseKey.CreateSubKey(REGISTRY_PATH_MAIL))
                    {
                        if (targetAddressKey == null)
                        {
                            DebugLog.Output("No Registry Key");
                            return false;
                        }

                        //送信先アドレスに、Userに保存されているアドレスリストをセットして上書き
                        targetAddressKey.SetValue(KEY_ADDRESS, addressList);
                    }
                }
            }
            catch(Exception e)
            {
                DebugLog.Output("WriteTargetAddress() {0}", e.Message);
                return false;
            }

            return true;
        }

        #region BaseViewPresenter
        /// <summary>
        /// Reflect to Configration
        /// </summary>
        /// <returns>結果</returns>
        public override bool Apply()
        {
            // 変更状態をコミットする
            var result = _manager.Commit();

            // The registry is written only after the commit has succeeded.
            if (!result)
            {
                ShowErrorMessage(Resources.User_SaveFail);
                return result;
            }

            //送信先アドレスを反映する
            // A failed registry write is reported as a save failure, since the service would keep
            // mailing the old addresses.
            if (!WriteTargetAddress())
            {
                ShowErrorMessage(Resources.User_SaveFail);
                return false;
            }

            return result;
        }

        /// <summary>
        ///  Abort the Change and Recover
        ///  変更を中断して元に戻す
        /// </summary>
        public override void Cancel()
        {
            // 編集状態を破棄
            _manager.Discard();

            // 登録されユーザ情報を再び読み込み
            UpdateUserList();
        }
        #endregion
    }
}
