using System;
using log4net;
using log4net.Config;

namespace SiSActivation.Logging
{
    /// <summary>
    /// log4net logger of one class; log4net is configured from the program's App.config.
    /// </summary>
    public class LanreLixClassLogger
    {
        static LanreLixClassLogger()
        {
            XmlConfigurator.Configure();
        }

        public LanreLixClassLogger(Type type)
        {
            Log = LogManager.GetLogger(type);
        }

        public ILog Log { get; private set; }

        /// <summary>True when errors of this class are logged.</summary>
        public bool isLogOn
        {
            get { return Log.IsErrorEnabled; }
        }
    }
}
