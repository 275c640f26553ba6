// Stands in for UnityEngine.KeyCode: the back key.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape
    }
}
