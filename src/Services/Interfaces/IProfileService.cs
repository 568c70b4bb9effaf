using System.Threading.Tasks;

namespace IxbeTia.Services.Interfaces
{
    /// <summary>
    /// Interface for the user's local profiles
    /// </summary>
    public interface IProfileService
    {
        /// <summary>
        /// Creates the profile with the given id
        /// </summary>
        /// <param name="id">Profile id</param>
        Task CreateProfileAsync(string? id);
    }
}
