namespace SharePointService
{
    class Utilities
    {
        /// <summary>
        /// Joins the parts with exactly one "/" between each two; the slashes at each join are
        /// dropped first, so "http://" at the start is kept.
        /// </summary>
        public static string CombineUri(params string[] parts)
        {
            string uri = parts[0];
            for (int i = 1; i < parts.Length; i++)
            {
                uri = uri.TrimEnd('/') + "/" + parts[i].TrimStart('/');
            }
            return uri;
        }
    }
}
