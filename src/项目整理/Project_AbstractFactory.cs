/*
 * Declares the project's client roles. The abstract Project gathers task, account, source and
 * class operations from four manager interfaces and exposes a fixed project name. Client overrides
 * every operation to throw NotImplementedException. TeacherClient and StudentClient derive from
 * Client, so calls on either of them throw the same way.
 */
namespace 项目整理
{
    public abstract class Project:ISourceManger,ITaskManager,IAccountManager,IClassManager
    {
        /// <summary>
        /// Static getter that returns a constant string and needs no instance.
        /// </summary>
        public static string ProjectName { get { return "建筑云课"; } }
        public abstract void DoTask();
        public abstract void EditTask();
        public abstract void ReceiveTask();
        public abstract void SendTask();

        public abstract void Login();
        public abstract void Logout();
        public abstract void SourceLimit();
        public abstract void SourceLoad();
        public abstract void SourceLook();

        public abstract void CreateClass();
        public abstract void FollowClass();
        public abstract void DeleteClass();
        public abstract void JoinClass();
        public abstract void ManagerClass();
    }
    /// <summary>
    /// A subclass gets real behaviour only by overriding an operation without calling base, since
    /// base calls land in these throwing bodies.
    /// </summary>
    public class Client : Project
    {
        public override void CreateClass()
        {
            throw new System.NotImplementedException();
        }

        public override void DeleteClass()
        {
            throw new System.NotImplementedException();
        }

        public override void DoTask()
        {
            throw new System.NotImplementedException();
        }

        public override void EditTask()
        {
            throw new System.NotImplementedException();
        }

        public override void FollowClass()
        {
            throw new System.NotImplementedException();
        }

        public override void JoinClass()
        {
            throw new System.NotImplementedException();
        }

        public override void Login()
        {
            throw new System.NotImplementedException();
        }

        public override void Logout()
        {
            throw new System.NotImplementedException();
        }

        public override void ManagerClass()
        {
            throw new System.NotImplementedException();
        }

        public override void ReceiveTask()
        {
            throw new System.NotImplementedException();
        }

        public override void SendTask()
        {
            throw new System.NotImplementedException();
        }

        public override void SourceLimit()
        {
            throw new System.NotImplementedException();
        }

        public override void SourceLoad()
        {
            throw new System.NotImplementedException();
        }

        public override void SourceLook()
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Both overrides call base, so EditTask and SendTask still throw NotImplementedException for
    /// teachers.
    /// </summary>
    public class TeacherClient:Client
    {
        public override void EditTask()
        {
            base.EditTask();
        }

        public override void SendTask()
        {
            base.SendTask();
        }
    }

    /// <summary>
    /// Adds no members, so every operation is Client's throwing version.
    /// </summary>
    public class StudentClient : Client
    {

    }
}
