// Stand-in for Unity's Object and GameObject: a named object that components can be added to.
namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            return new T { name = name };
        }
    }
}
