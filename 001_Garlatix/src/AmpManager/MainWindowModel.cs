/*
 * View model bound to the main window. It holds the list of page presenters, the selected page,
 * the panel that page shows, and OK, Cancel and Apply commands that MainWindowPresenter assigns.
 * Changing the selection asks the current page whether it can be left, and a refusal is undone
 * after the binding settles.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Garlatix.AmpManager.Views;

namespace Garlatix.AmpManager
{
    public class MainWindowModel : ViewModel
    {
        #region Promert
        private BaseViewPresenter _selected;
        public ObservableCollection<BaseViewPresenter> ContentList { get; private set; }

        public BaseViewPresenter SelectedContent
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    // Leaving is allowed when nothing was selected yet, as on the first
                    // assignment, or when the page agrees. Only then does ContentView switch to
                    // the new page's panel, and a null selection gives a null panel.
                    if (_selected == null || _selected.CanLeaveFromWindow())
                    {
                        _selected = value;
                        OnPropertyChanged("SelectedContent");
                        ContentView = _selected?.ContentView;
                    }
                    else
                    {
                        // On refusal, the new value is accepted and announced briefly so the bound
                        // selector finishes its update. The original is then set back through this
                        // same setter on a later dispatcher turn, and ContentView never changes.
                        // That revert asks the briefly selected page CanLeaveFromWindow.
                        var orgValue = _selected;
                        _selected = value;
                        OnPropertyChanged("SelectedContent");
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SelectedContent = orgValue;
                            OnPropertyChanged(string.Format("{0}", SelectedContent));
                        }));
                    }
                }
            }
        }

        private Panel _contentView;
        public Panel ContentView
        {
            get
            {
                return _contentView;
            }
            set
            {
                if (_contentView != value)
                {
                    _contentView = value;
                    OnPropertyChanged("ContentView");
                }
            }
        }

        public System.Windows.Input.ICommand OkCommand { get; set; }
        public System.Windows.Input.ICommand CancelCommand { get; set; }
        public System.Windows.Input.ICommand ApplyCommand { get; set; }
        #endregion

        #region Ctor

        public MainWindowModel()
        {
            ContentList = new ObservableCollection<BaseViewPresenter>();
        }
        #endregion
    }
}
