using System;
using System.Threading;

namespace Attain.Core.Logging.Alerts
{
    // Ambient marker: any log write made inside the scope is alert machinery, so the alert hooks ignore it —
    // one mail can never emit another. Entering also replaces the ambient correlation id (cleared when none is given).
    public static class AlertScope
    {
        private static readonly AsyncLocal<bool> _sending = new AsyncLocal<bool>();
        private static readonly AsyncLocal<Guid?> _correlation = new AsyncLocal<Guid?>();

        public static bool IsSending => _sending.Value;

        // The correlation id set on Enter for the current scope.
        public static Guid? CorrelationId => _correlation.Value;

        public static IDisposable Enter(Guid? correlationId = null)
        {
            var previous = (_sending.Value, _correlation.Value);
            _sending.Value = true;
            _correlation.Value = correlationId;
            return new Exit(previous);
        }

        private sealed class Exit : IDisposable
        {
            private (bool sending, Guid? correlationId) _previous;

            public Exit((bool, Guid?) previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                _sending.Value = _previous.sending;
                _correlation.Value = _previous.correlationId;
            }
        }
    }
}
