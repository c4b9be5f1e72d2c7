/*
 * Platform contract that prepares a video at a path for compression, returning a string.
 */
using System.Threading.Tasks;

namespace WelriVia.Interfaces
{
    public interface ICompressVideo
    {
        Task<string> PrepareVideoToCompress(string inputPath);
    }
}
