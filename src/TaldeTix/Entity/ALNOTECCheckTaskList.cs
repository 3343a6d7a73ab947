/*
 * Data shapes for a list of inspection tasks: a wrapper whose Data list holds ALNOTECCheckTask
 * entries, each tying a store and a device to one task and its outcome. Apart from storeID, all
 * fields are strings.
 */
namespace TaldeTix.Entity
{
    using System.Collections.Generic;

    public class ALNOTECCheckTaskList
    {
        /// <summary>
        /// Null until assigned, because the auto-property has no initializer.
        /// </summary>
        public List<ALNOTECCheckTask> Data
        {
            get;
            set;
        }
    }

    public class ALNOTECCheckTask
    {
        /// <summary>
        /// The only numeric field, so a missing value here reads as 0 rather than null.
        /// </summary>
        public int storeID                  //门店ID
        {
            get;
            set;
        }

        /// <summary>
        /// Held as text; no time parsing happens in this type.
        /// </summary>
        public string checkTime             //设备网点模版维护的巡检时间
        {     
            get;
            set;
        }

        public string uuid                  //设备唯一标识
        {
            get;
            set;
        }
        public string taskID                //任务ID
        {
            get;
            set;
        }
        public string taskType              //任务类型
        {
            get;
            set;
        }
        public string taskName              //任务项目
        {
            get;
            set;
        }
        public string taskContent           //任务内容
        {
            get;
            set;
        }
        public string taskCheckname         //数采方法
        {
            get;
            set;
        }
        public string taskTPdev             //TP设备类型
        {
            get;
            set;
        }

        public string remark                //备注                          
        {
            get;
            set;
        }
        /// <summary>
        /// Stored as a string rather than a bool, so this type does not limit it to "true" or
        /// "false".
        /// </summary>
        public string result                //巡检结果(true or false)
        {
            get;
            set;
        }
    }
}
