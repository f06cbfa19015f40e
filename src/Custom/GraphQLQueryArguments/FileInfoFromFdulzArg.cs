using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Model.Classes;

namespace Briraria.Delo.GraphQL.Module.Custom.GraphQLQueryArguments
{
    /// <summary>
    /// Информация о файле и его подписях из ФДУЛЗ.
    /// </summary>
    public class FileInfoFromFdulzArg
    {
        /// <summary>
        /// Режим загрузки из ФДУЛЗ.
        /// </summary>
        public LoadModeFromFdulz LoadMode { get; set; }

        /// <summary>
        /// Файлы к загрузке.
        /// </summary>
        public IEnumerable<FileInfoFromFdulz> Files { get; set; }

        /// <summary>
        /// Файлы подписей.
        /// </summary>
        public IEnumerable<FileInfoFromFdulz> Signatures { get; set; }
    }
}
