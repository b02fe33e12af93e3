/*
 * Keeps the RemotingProxy passed to the constructor in a protected field, next to table-name and
 * primary-key-name fields that derived classes can set.
 */
using System;
using ApServerProvider;

namespace Com.Garravik.MES.App
{
    /// <summary>
    /// 业务层基类：经 RemotingProxy 访问应用服务器的数据库
    /// </summary>
    public class BaseApp
    {
        protected RemotingProxy _remotingProxy;
        protected string TABLE_NAME;
        protected string PK_NAME;

        public BaseApp(RemotingProxy remotingProxy)
        {
            _remotingProxy = remotingProxy;
        }
    }
}
