/*
 * Pairs a list of WPF brushes with a selection flag. The constructor stores the list it is given,
 * not a copy.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ELLEDEX.Business.Model.Basic
{
    public class RainbowModel
    {
        public List<Brush> Brushes { get; set; }
        public bool IsSelected { get; set; }
        public RainbowModel() { }

        public RainbowModel(List<Brush> brushes, bool isSelected)
        {
            Brushes = brushes;
            IsSelected = isSelected;
        }
    }
}
