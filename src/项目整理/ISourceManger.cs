/*
 * Declares three parameterless, void operations on sources that every implementer must supply.
 */
namespace 项目整理
{
    public interface ISourceManger
    { 
        void SourceLimit();
        void SourceLoad();
        void SourceLook();
    }
}
