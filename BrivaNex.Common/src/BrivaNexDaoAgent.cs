/*
 * Builds the shared default data-access utility once, in the static constructor that runs on first
 * use of the class, from the iBATIS configuration file in the config folder.
 */
using IBatisNet.DataMapper;
using IBatisNet.DataMapper.Configuration;
using System;
using BrivaNex.Utility;

namespace BrivaNex.Common
{
    public class BrivaNexDaoAgent
    {
        public static BrivaNexDaoUtility DaoDefault;
        public static BrivaNexDaoUtility DaoSampledData;

        static BrivaNexDaoAgent()
        {
            try
            {

                DomSqlMapBuilder domBuilder = new DomSqlMapBuilder();
                Uri path = new Uri((System.AppDomain.CurrentDomain.BaseDirectory + "config/sqlmap.config"));
                ISqlMapper sqlMap = domBuilder.Configure("config/sqlmap.config");

                DaoDefault = new BrivaNexDaoUtility(sqlMap);
            }
            catch (Exception ex)
            {
                // Failures are logged, together with the inner exception when there is one, and
                // thrown on, so every use of the class reports the configuration error.
                BrivaNexLogger.Error("haha:" + ex.Message + "\r\n" + ex.StackTrace+"\r\n");

                if(ex.InnerException !=null)
                {
                    BrivaNexLogger.Error("haha:" + ex.InnerException.Message + "\r\n" + ex.InnerException.StackTrace);
                }
                throw;
            }
        }
    }
}
