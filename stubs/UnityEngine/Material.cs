// Stands in for UnityEngine.Material: nothing is drawn, so its values are not kept.
namespace UnityEngine
{
    public sealed class Material : Object
    {
        public void SetFloat(string propertyName, float value)
        {
        }
    }
}
