using System;
using System.Diagnostics;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     The warning the <c>Confluent.Kafka</c> namespaces report while the build is a preview.
    /// </summary>
    internal static class PreviewWarning
    {
        internal const string
            Message = "The .NET client is in preview and not yet recommended for production use. "
                      + "The public API is not stable before the GA release and may change. "
                      + "We welcome your feedback while the design is still open";

        /// <summary>
        ///     The <see cref="AppContext"/> switch that silences the warning. Set it to true
        ///     (for example in <c>runtimeconfig.json</c>) to suppress the message.
        /// </summary>
        internal const string DisableSwitchName = "Confluent.Kafka.DisablePreviewWarning";

        /// <summary>
        ///     Reports the warning to <see cref="Trace"/>, and to the console only when no
        ///     application has configured a listener.
        /// </summary>
        internal static void Log()
        {
            // TryGetSwitch returns false when the switch is unset, so the warning is reported
            // unless the switch is explicitly true.
            if (AppContext.TryGetSwitch(DisableSwitchName, out bool disabled) && disabled)
            {
                return;
            }

            // Each output has its own try, so a failure in tracing does not stop the console
            // write, and the reverse.
            try
            {
                Trace.TraceWarning(Message);
            }
            catch (Exception)
            {
                // Tracing unavailable.
            }

            try
            {
                // An application listener already receives the Trace call above, so the console
                // copy is skipped to avoid reporting the warning twice.
                if (!HasApplicationListener())
                {
                    Console.Error.WriteLine(Message);
                }
            }
            catch (Exception)
            {
                // Console output unavailable (closed standard error).
            }
        }

        /// <summary>
        ///     Whether a listener that counts as routing the warning has been configured: any
        ///     <see cref="TraceListener"/> other than a <see cref="DefaultTraceListener"/>. A
        ///     <see cref="DefaultTraceListener"/> that sets
        ///     <see cref="DefaultTraceListener.LogFileName"/> is counted: writing to a file is a
        ///     deliberate routing decision. When the listeners cannot be read, a listener is assumed.
        /// </summary>
        private static bool HasApplicationListener()
        {
            try
            {
                foreach (object? listener in Trace.Listeners)
                {
                    // Only a DefaultTraceListener with no log file is ignored; any other listener
                    // counts.
                    if (!(listener is DefaultTraceListener defaultListener)
                        || !string.IsNullOrEmpty(defaultListener.LogFileName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (InvalidOperationException)
            {
                // Assuming a listener here means the console write is skipped.
                return true;
            }
        }
    }
}
