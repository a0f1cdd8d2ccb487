using System.Collections.Generic;
using System.Linq;

namespace RaltaTia
{
    /// <summary>
    /// Collects the bytes received by every download of one transfer. Download threads call
    /// Record while the form's timer calls Snapshot, so every member takes the same lock.
    /// </summary>
    sealed class TransferMeter
    {
        readonly object _gate = new object();
        readonly Dictionary<string, long> _items = new Dictionary<string, long>();
        long _total; string _phase = ""; int _attempt; bool _active;

        public void Begin(long totalBytes, string phase)
        {
            lock (_gate) { _items.Clear(); _total = totalBytes; _phase = phase; _attempt = 0; _active = true; }
        }

        /// <summary>
        /// Drops what an earlier attempt of this item received, so a retry does not count twice.
        /// </summary>
        public void ResetItem(string key)
        {
            lock (_gate) _items[key] = 0;
        }

        /// <summary>
        /// Sets the cumulative bytes of one item, as WebClient reports BytesReceived.
        /// </summary>
        public void Record(string key, long bytes)
        {
            lock (_gate) _items[key] = bytes;
        }

        public void Retry(int attempt)
        {
            lock (_gate) _attempt = attempt;
        }

        public void End()
        {
            lock (_gate) _active = false;
        }

        public TransferSnapshot Snapshot()
        {
            lock (_gate)
            {
                long received = _items.Values.Sum();
                string text = _phase + ": " + (received / 1048576.0).ToString("0.0") + " MB de " + (_total / 1048576.0).ToString("0.0") + " MB";
                if (_attempt > 1) text += " • tentativa " + _attempt;
                return new TransferSnapshot { Active = _active, Text = text, Fraction = _total > 0 ? (double)received / _total : 0 };
            }
        }
    }

    sealed class TransferSnapshot
    {
        public bool Active { get; set; }
        public string Text { get; set; }
        public double Fraction { get; set; }
    }
}
