using System;

namespace GMap.NET.MapProviders
{
    /// <summary>
    /// The client's own map provider for tiles kept in a local folder (StaticFields.CustomMapLocationFolder,
    /// set in the application settings); OtherProvider is the map it stands over.
    /// </summary>
    public class CustomLocalMapTileProvider : NamedProvider<CustomLocalMapTileProvider>
    {
        private static readonly Guid gId = new Guid("6E9B2D0C-4F0A-4C1B-9C7E-2B5D8A3F1E47");

        public override Guid Id => gId;

        public override string Name => "CustomLocalMapTiles";

        public string LocalFolderLocation { get; set; }

        public GMapProvider OtherProvider { get; set; }

        /// <summary>The tiles' file extension (png).</summary>
        public string FileExtension { get; set; }
    }
}
