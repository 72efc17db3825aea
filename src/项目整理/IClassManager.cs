/*
 * Declares five parameterless, void class operations: create, follow, delete, join and manage.
 */
namespace 项目整理
{
    public interface IClassManager
    {
        void CreateClass();
        void FollowClass();
        void DeleteClass();
        void JoinClass();
        void ManagerClass();
    }
}
