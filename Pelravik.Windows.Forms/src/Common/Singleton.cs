/*
 * Exposes one shared T per closed generic type, created with T's parameterless constructor when
 * that type first initializes.
 */
namespace Pelravik.Windows.Forms.Common
{
    public abstract class Singleton<T> where T : class, new()
    {
        protected static T _instance = new T();
        protected Singleton() { }

        public static T Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
