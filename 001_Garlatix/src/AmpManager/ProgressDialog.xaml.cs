/*
 * Code-behind for a progress dialog that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.AmpManager
{
  /// <summary>
  /// ProgressDialog.xaml の相互作用ロジック
  /// </summary>
  public partial class ProgressDialog : Dialog
  {
    public ProgressDialog()
    {
      InitializeComponent();
    }
  }
}
