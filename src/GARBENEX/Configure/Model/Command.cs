using System;

namespace GARBENEX.Configure.Model
{
    /// <summary>
    /// 指令
    /// </summary>
    public class Command
    {
        /// <summary>
        /// 指令编号, such as "003"
        /// </summary>
        public String CommandID { get; set; }
        /// <summary>
        /// 指令内容: the frame "*<password>,<id>[,<value>...]#"
        /// </summary>
        public String CommandContent { get; private set; } = "";
        /// <summary>
        /// 状态
        /// 0.未发送
        /// 1.已发送,等待反馈
        /// 2.成功
        /// 3.失败
        /// </summary>
        public Int32 Status { get; private set; }
        /// <summary>
        /// 是否需要反馈
        /// </summary>
        public Boolean IsResponse { get; set; } = true;

        /// <summary>
        /// 修改指令内容
        /// </summary>
        /// <param name="commandContent"></param>
        public void ModifyCommandContent(String commandContent)
        {
            CommandContent = commandContent;
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="status"></param>
        public void ModifyStatus(Int32 status)
        {
            Status = status;
        }
    }
}
