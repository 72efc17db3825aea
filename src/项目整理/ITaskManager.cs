/*
 * Declares four parameterless task operations, edit, send, receive and do, all returning void.
 */
namespace 项目整理
{
    public interface ITaskManager
    {
        void EditTask();
        void SendTask();
        void ReceiveTask();
        void DoTask();
     }
}
