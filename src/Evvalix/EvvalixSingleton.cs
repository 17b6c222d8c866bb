/*
 * Lazily creates one shared T through its parameterless constructor the first time Instance is
 * read.
 */
namespace Evvalix
{
    public class EvvalixSingleton<T> where T : new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new T();
                }

                return instance;
            }
        }
    }
}
