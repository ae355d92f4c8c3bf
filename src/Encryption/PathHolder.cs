namespace Encryption
{
    internal class PathHolder<T>
    {
        public PathHolder(T path)
        {
            Path = path;
        }

        public T Path { get; private set; }
    }
}
