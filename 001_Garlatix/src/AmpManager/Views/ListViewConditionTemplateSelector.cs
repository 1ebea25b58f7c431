/*
 * Picks the row template for each condition: an IConditionListViewItem whose HasThreshold is set
 * gets ThresholdTemplate, and any other item gets TextOnlyTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.AmpManager.Views
{
    public class ListViewConditionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextOnlyTemplate { get; set; }

        public DataTemplate ThresholdTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not condition items, null included, fall back to the text-only
            // template.
            if (!(item is IConditionListViewItem) || !((IConditionListViewItem)item).HasThreshold)
                return TextOnlyTemplate;
            else
                return ThresholdTemplate;
        }
    }
}
