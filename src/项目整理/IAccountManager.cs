/*
 * Declares parameterless login and logout operations that every implementing account manager must
 * provide.
 */
namespace 项目整理
{
    public interface IAccountManager
    {
        void Login();
        void Logout();
    }
}
