/*
 * Holds one log row for display: its level, time and message.
 */
namespace DMTransferClient
{
    using System;

    public class LogItem
    {
        public String LogLevel { get; set; }
        public DateTime LogDate { get; set; }
        public String LogMessage { get; set; }
        public LogItem()
        {

        }
    }
}
