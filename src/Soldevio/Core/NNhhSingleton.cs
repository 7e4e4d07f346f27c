namespace Soldevio.Core
{
    public class NNhhSingleton<T> where T : class, new()
    {
        static T m_instance;

        public static T Instance
        {
            get { return m_instance ??= new T(); }
        }
    }
}
