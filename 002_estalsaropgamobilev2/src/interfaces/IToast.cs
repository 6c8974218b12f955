namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IToast
    {
        /// <summary>
        /// Shows a short message on the screen.
        /// </summary>
        void Create(string message);
    }
}
