/// <summary>
/// Singleton for plain classes; the instance is built once, through a private constructor if need be.
/// </summary>
public class SingletonA<T> where T : class
{
    private static T m_instance;

    public static T Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = (T)System.Activator.CreateInstance(typeof(T), true);
            }
            return m_instance;
        }
    }
}
