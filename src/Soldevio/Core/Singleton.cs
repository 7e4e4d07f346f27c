/*
 * Hands out one T per type, made with new on the first Instance read.
 */
namespace Soldevio.Core
{
    public class Singleton<T> where T : class, new()
    {
        static T m_instance;

        public static T Instance
        {
            get { return m_instance ??= new T(); }
        }
    }
}
