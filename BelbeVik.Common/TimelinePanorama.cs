/*
 * An ItemsControl that adds no behaviour to its base class.
 */
using System.Windows.Controls;

namespace BelbeVik.Common
{
    public class TimelinePanorama : ItemsControl
    {
        public TimelinePanorama()
        {
        }
    }
}
