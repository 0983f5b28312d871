/*
 * XML-serialized list of update tasks, plus the service name and restart flag that go with them.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.VideoUtils.Protocol.Info
{
    [Serializable]
    public class UpdateTaskList
    {
        public static readonly string UpdateTaskFile = "UpadateTask.xml";

        private List<UpdateTask> tasks = new List<UpdateTask>();

        public List<UpdateTask> Tasks
        {
            get { return tasks; }
            set { tasks = value; }
        }

        private string serviceName;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        /// <summary>
        /// Defaults to true, so a list read from XML without this element asks for a restart.
        /// </summary>
        private bool needRestart = true;

        public bool NeedRestart
        {
            get { return needRestart; }
            set { needRestart = value; }
        }

        public string GetServiceName()
        {
            // A null or empty service name falls back to the fixed default name.
            return !string.IsNullOrEmpty(serviceName) ? serviceName : "braratroAgent";
        }
    }
}
