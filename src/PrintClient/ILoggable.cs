/*
 * Marks an object that emits text lines through its outputText event.
 */
namespace PrintClient
{ 
    public interface ILoggable
    {
        event OutputHandler outputText;
    }
}
