// Stand-in for the maker's data-provider, snapshot and category contracts (Devart.DbForge,
// Devart.DbForge.Snapshot), as the application's recent lists read them.
using System;
using System.Drawing;

namespace Devart.DbForge
{
    /// <summary>
    /// An error whose message is shown to the user as it is.
    /// </summary>
    public class MessageException : Exception
    {
        public MessageException(string message) : base(message)
        {
        }
    }

    public interface IDatabaseProvider
    {
    }

    /// <summary>
    /// Creates a provider's objects by name, such as its "ConnectionString" builder.
    /// </summary>
    public interface IFactory
    {
        object CreateObject(string name);
    }

    public interface IDatabaseProviderService
    {
        /// <summary>
        /// The provider of that name; MessageException for a name the shell does not know.
        /// </summary>
        IDatabaseProvider this[string providerName] { get; }
    }

    public interface ICategory
    {
        string Name { get; }
    }

    public interface ICategoryImageProvider
    {
        Image GetImage(Guid categoryId);
    }

    public interface ICategoryService
    {
        /// <summary>
        /// The category of that id; ArgumentException for an unknown id.
        /// </summary>
        ICategory GetCategory(Guid categoryId);
        ICategoryImageProvider GetCategoryImageProviderByCategory(Guid categoryId);
    }

    public interface ISummaryWindowService
    {
    }

    /// <summary>
    /// Where a side of a recent document keeps its schema.
    /// </summary>
    public enum StorageType
    {
        Unknown,
        None,
        Database,
        Project,
        Snapshot,
        VersionControl,
        Type
    }
}

namespace Devart.DbForge.Snapshot
{
    public interface ISnapshotInfo
    {
        string DatabaseName { get; }
    }

    public interface ISnapshotInfoReader
    {
        ISnapshotInfo ReadSnapshotInfo(string fileName);
    }
}
