/*
 * Builds the log4net setup in code so that log events go to a SQL Server table through an ADO.NET
 * appender. Configure makes six parameters, one for each column of the insert, and adds them to
 * the appender before activating it. It then clears the root logger's appenders, adds this one and
 * sets the NHibernate loggers to errors only. SetLevel changes the threshold of one named logger
 * by looking up the level by name.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.Data;

namespace DMTransferClient
{
    public static class LogFactory
    {
        public static void Configure(string connectionstring)
        {
            AdoNetAppenderParameter paramLogdate = new AdoNetAppenderParameter();
            paramLogdate.ParameterName = "@log_date";
            paramLogdate.DbType = DbType.DateTime;
            // RawTimeStampLayout passes the event time as a DateTime value rather than as
            // formatted text, to match DbType.DateTime.
            paramLogdate.Layout = new RawTimeStampLayout();

            AdoNetAppenderParameter paramThread = new AdoNetAppenderParameter();
            // One converter is reused for every text parameter; it wraps a pattern layout so it
            // can serve as the raw layout that a parameter needs.
            RawLayoutConverter con = new RawLayoutConverter();
            paramThread.ParameterName = "@thread";
            paramThread.DbType = DbType.String;
            paramThread.Size = 255;
            paramThread.Layout = (IRawLayout)con.ConvertFrom(new PatternLayout("%thread"));

            AdoNetAppenderParameter paramLevel = new AdoNetAppenderParameter();
            paramLevel.ParameterName = "@log_level";
            paramLevel.DbType = DbType.String;
            paramLevel.Size = 50;
            paramLevel.Layout = (IRawLayout)con.ConvertFrom(new PatternLayout("%level"));


            AdoNetAppenderParameter paramLogger = new AdoNetAppenderParameter();
            paramLogger.ParameterName = "@logger";
            paramLogger.DbType = DbType.String;
            paramLogger.Size = 255;
            paramLogger.Layout = (IRawLayout)con.ConvertFrom(new PatternLayout("%logger"));


            AdoNetAppenderParameter paramMessage = new AdoNetAppenderParameter();
            paramMessage.ParameterName = "@message";
            paramMessage.DbType = DbType.String;
            // Sizes give each text parameter's declared length: 255 for thread and logger, 50 for
            // level, 4000 for message and 2000 for exception.
            paramMessage.Size = 4000;
            paramMessage.Layout = (IRawLayout)con.ConvertFrom(new PatternLayout("%message"));

            AdoNetAppenderParameter paramException = new AdoNetAppenderParameter();
            paramException.ParameterName = "@exception";
            paramException.DbType = DbType.String;
            paramException.Size = 2000;
            paramException.Layout = (IRawLayout)con.ConvertFrom(new ExceptionLayout());

            AdoNetAppender appender = new AdoNetAppender();
            // A buffer of 1 writes each event as soon as it is logged instead of holding it for a
            // batch.
            appender.BufferSize = 1;
            appender.CommandType = CommandType.Text;
            appender.ConnectionType = "System.Data.SqlClient.SqlConnection, System.Data, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            appender.ConnectionString = connectionstring;

            // Every @ name here must match the ParameterName of one of the parameters added below.
            appender.CommandText = "INSERT INTO Log4Net ([Date],[Thread],[Level],[Logger],[Message],[Exception]) "
                + "VALUES (@log_date, @thread, @log_level, @logger, @message, @exception)";

            appender.AddParameter(paramLogdate);
            appender.AddParameter(paramThread);
            appender.AddParameter(paramLevel);
            appender.AddParameter(paramLogger);
            appender.AddParameter(paramMessage);
            appender.AddParameter(paramException);
            // ActivateOptions must come after all properties and parameters are set, since the
            // appender uses them from then on.
            appender.ActivateOptions();

            Hierarchy hierarchy = (Hierarchy)(LogManager.GetRepository());

            // Init may run again; the appenders of the earlier run would write every line twice.
            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.AddAppender(appender);
            // The root logger at All lets every event through; the two SetLevel calls below raise
            // the threshold for the NHibernate loggers alone.
            hierarchy.Root.Level = log4net.Core.Level.All;
            hierarchy.Configured = true;
            BasicConfigurator.Configure(hierarchy);
            SetLevel("NHibernate", "Error");
            SetLevel("NHibernate.SQL", "Error");
        }

        public static void SetLevel(string loggerName, string levelName)
        {
            log4net.Repository.Hierarchy.Logger log = ((log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(loggerName).Logger);
            // The level is found by its name in the repository's level map, for example "Error".
            log.Level = log.Hierarchy.LevelMap[levelName];
        }

    }
}
