/*
 * Declares an asynchronous source of configuration data: it checks version support, fetches the
 * client version and configuration metadata, returns named files as strings and exposes its origin
 * URI.
 */
namespace DSAServiceCore.Interfaces
{
    using System;
    using System.Threading.Tasks;

    using Models;

    public interface IConfigurationDataSource
    {
        Task<bool> DoesClientSupportDataVersion();

        Task<Version> GetCurrentDsaClientVersion();

        Task<ConfigurationMetadata> GetConfigurationMetadata();

        string GetFile(string filename);

        Uri SourceUri { get; }
    }
}
