// Stand-in for the Squirrel (squirrel.windows) library (not served by any package registry here): how
// the update manager fetches the release list from a web address, and the default way, a WebClient
// (so that its proxy, credentials and headers apply).
using System.Net;
using System.Threading.Tasks;

namespace Squirrel
{
    public interface IFileDownloader
    {
        Task<byte[]> DownloadUrl(string url);
    }

    public class FileDownloader : IFileDownloader
    {
        private readonly WebClient _webClient;

        public FileDownloader(WebClient providedClient = null)
        {
            _webClient = providedClient ?? new WebClient();
        }

        public Task<byte[]> DownloadUrl(string url) => _webClient.DownloadDataTaskAsync(url);
    }
}
