/*
 * Backs the user list screen: users sit in an observable collection shown through a
 * CollectionViewSource, and sort state is kept as a column index and a direction. Setting the
 * columns, sort column or direction through their properties runs ResetSortInfo, which copies that
 * state onto the column arrows and the view's sort descriptions. With no columns yet,
 * ResetSortInfo changes nothing, so the presenter's initial sort takes effect once the view
 * assigns UserListColumns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Garlatix.AmpManager.Views
{
    /// <summary>
    /// User Config ViewModel
    /// </summary>
    public class UserConfigViewModel : ViewModel
    {
        /// <summary>
        /// ユーザー情報リスト
        /// </summary>
        private ObservableCollection<UserInfoViewModel> _userList;

        /// <summary>
        /// 選択されているユーザー
        /// </summary>
        private UserInfoViewModel _selectedUser;
        
        /// <summary>
        /// Sort Direction of User List
        /// </summary>
        private ListSortDirection? _sortDirection;

        /// <summary>
        /// 通知先ユーザのソート順（カラムインデックス）
        /// </summary>
        private int _sortColumn;

        /// <summary>
        /// UserListの列(ソート用)
        /// </summary>
        private ObservableCollection<DataGridColumn> _columns;

        /// <summary>
        /// ユーザ リストソース
        /// </summary>
        public CollectionViewSource UserListSource { get; set; }

        /// <summary>
        /// View Model of Selected User Info
        /// 選択されているユーザー情報のViewModel
        /// </summary>
        public UserInfoViewModel SelectedUserInfo
        {
            get { return _selectedUser; }

            set
            {
                // Only a different instance is stored and announced, so re-selecting the same user
                // raises no PropertyChanged.
                if(_selectedUser != value)
                {
                    _selectedUser = value;
                    OnPropertyChanged(nameof(SelectedUserInfo));
                }
            }
        }

        /// <summary>
        /// ユーザのソートカラム
        /// </summary>
        public ObservableCollection<DataGridColumn> UserListColumns
        {
            get { return _columns; }

            set
            {
                // Each new column collection gets the stored sort reapplied to it at once.
                if(_columns != value)
                {
                    _columns = value;
                    ResetSortInfo();
                }
            }
        }

        /// <summary>
        /// ユーザリストのソートデータ
        /// </summary>
        public int UserListSortColumn
        {
            get { return _sortColumn; }

            set
            {
                // Only a changed index reapplies the sort; setting the current value, such as 0 on
                // a new instance, does nothing.
                if(_sortColumn != value)
                {
                    _sortColumn = value;
                    ResetSortInfo();
                }
            }
        }

        /// <summary>
        /// ユーザリストのソート順
        /// </summary>
        public ListSortDirection? UserListSortDirection
        {
            get { return _sortDirection; }

            set
            {
                // Setting null here clears every column's arrow and all sort descriptions once
                // columns are known.
                if(_sortDirection != value)
                {
                    _sortDirection = value;
                    ResetSortInfo();
                }
            }
        }

        /// <summary>
        /// Add Button
        /// 追加ボタン
        /// </summary>
        public ICommand AddButton { get; set; }

        /// <summary>
        /// Edit Button
        /// 編集ボタン
        /// </summary>
        public ICommand EditButton { get; set; }

        /// <summary>
        /// Delete Button
        /// 削除ボタン
        /// </summary>
        public ICommand DeleteButton { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UserConfigViewModel()
        {
            _userList = new ObservableCollection<UserInfoViewModel>();
            // Sort descriptions go on this view source, so they reorder what its view shows
            // without moving items in _userList.
            UserListSource = new CollectionViewSource
            {
                Source = _userList
            };

            // Registers a new lock object with WPF so that collection changes raised off the UI
            // thread are accepted by bound views; WPF takes this lock when it reads the
            // collection.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(_userList, new object());
        }

        /// <summary>
        /// Add User Info
        /// ユーザー情報の追加
        /// </summary>
        /// <param name="userInfo">User Info</param>
        public void AddUserInfo(UserInfoViewModel userInfo)
        {
            _userList.Add(userInfo);
        }

        /// <summary>
        /// Remove User Info
        /// ユーザーの削除
        /// </summary>
        /// <param name="userInfo">User Info</param>
        public void RemoveUserInfo(UserInfoViewModel userInfo)
        {
            _userList.Remove(userInfo);
        }

        /// <summary>
        /// ユーザ一覧リストをクリアする
        /// </summary>
        public void ClearUserList()
        {
            _userList.Clear();
        }

        /// <summary>
        /// ユーザ一覧リストカラムのソート情報を更新する。
        /// </summary>
        /// <param name="sender">一覧ヘッダー</param>
        /// <param name="e">ヘッダー選択情報</param>
        public void UserListSorting(object sender, DataGridSortingEventArgs e)
        {
            string sortKey = e.Column.SortMemberPath;
            // This is the column's direction before the click is processed, and it decides the
            // toggle below.
            ListSortDirection? direction = e.Column.SortDirection;

            // A column without SortMemberPath leaves the stored state unchanged; otherwise the
            // fields are written directly, so ResetSortInfo does not run and the grid's own sort
            // goes ahead since the event is not marked handled.
            if (sortKey == null) { return; }

            //ソートするカラムを更新する
            _sortColumn = e.Column.DisplayIndex;

            //ソート順序を更新する
            if (direction != null)
            {
                // Ascending becomes Descending, while null or Descending becomes Ascending, so a
                // first click on a header records Ascending.
                if (direction == ListSortDirection.Ascending)
                {
                    _sortDirection = ListSortDirection.Descending;
                    return;
                }
            }
            _sortDirection = ListSortDirection.Ascending;
        }

        /// <summary>
        /// 作成済みソート情報を削除して初期状態に戻す
        /// </summary>
        public void ResetSortInfo()
        {
            CollectionViewSource viewSource = UserListSource;

            // A negative index or a null direction means no sort: arrows on all columns are
            // cleared and the sort descriptions emptied, but only once columns are known.
            if (_sortColumn < 0 || _sortDirection == null)
            {
                if (_columns != null)
                {
                    //ソート状態をクリアする
                    foreach (DataGridColumn column in _columns)
                    {
                        column.SortDirection = null;
                    }

                    //ソート状態をクリアする
                    viewSource.SortDescriptions.Clear();
                }
            }
            else
            {
                // Missing columns or an index past their count leave grid and view as they are;
                // for example index 3 with three columns applies nothing.
                if (_columns != null && _columns.Count > _sortColumn)
                {
                    _columns[_sortColumn].SortDirection = _sortDirection;

                    //ソート状態をクリアする
                    viewSource.SortDescriptions.Clear();

                    // After this the view holds exactly one sort description, on the chosen
                    // column's SortMemberPath, so any earlier sort is replaced.
                    viewSource.SortDescriptions.Add(new SortDescription(
                        _columns[_sortColumn].SortMemberPath, (ListSortDirection)_sortDirection));
                }
            }
        }
    }
}
