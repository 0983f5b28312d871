using System;
using System.Collections.Generic;

namespace Brarovo.VideoUtils.Protocol
{
    /// <summary>
    /// Настройка Proxy на камере
    /// 
    /// Пример:
    /// ExternalRouterIp = 203.0.113.66
    /// 
    /// InternalRouterIp = 10.0.1.1
    /// 
    /// ProxyItems
    /// - CameraId = GUID
    /// - ExternalPort = 20001
    /// - InternalPort = 80
    /// - InternalIp = 10.0.1.20
    /// 
    /// </summary>
    public class ProxyConfig
   {
       public string ExternalRouterIp { get; set; }

       public string InternalRouterIp { get; set; }

       public List<ProxyItem> ProxyItems { get; set; }

       public ProxyConfig()
       {
           ProxyItems = new List<ProxyItem>();
       }
   }

    public class ProxyItem
    {
        public Guid? CameraId { get; set; }

        /// <summary>
        /// Например, 20001 - для внешнего мира к камере
        /// </summary>
        public int ExternalPort { get; set; }

        /// <summary>
        /// Например, 80 - на камере
        /// </summary>
        public int InternalPort { get; set; }

        /// <summary>
        /// IP камеры в локальной сети. Если не задано - то будет задаваться CameraIP, которая задана для камеры
        /// </summary>
        public string InternalIp { get; set; }

        public override string ToString()
        {
            return string.Format("CameraId={0}, ExternalPort={1}, InternalPort={2}, InternalIp={3}", CameraId, ExternalPort, InternalPort, InternalIp);
        }
    }
}
