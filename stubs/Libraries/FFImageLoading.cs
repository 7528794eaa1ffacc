// Stand-in for FFImageLoading's core (no registry serves it): only the members this project calls.
using System.Net.Http;
using FFImageLoading.Config;

namespace FFImageLoading
{
    /// <summary>
    /// The image loader's shared service. Config starts as a default configuration with its own
    /// HttpClient; Initialize replaces it.
    /// </summary>
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration)
        {
            this.Config = configuration ?? new Configuration();
        }
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; } = new HttpClient();
    }
}
