/*
 * An ObservableCollection of Signal, so WPF bindings are notified when signals are added or
 * removed.
 */
using System.Collections.ObjectModel;

namespace Lib_IQ_EoL
{
    public class SignalList : ObservableCollection<Signal>
    {
        public SignalList() { }
    }
}
