/*
 * Turns mutation input strings of the form operation#kind#id into blob handle sources for file
 * references. Both public methods go through DeserializeResult, so CanDeserialize returns true for
 * exactly the strings for which Deserialize builds a handle.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.GraphQL.Services.Mutations;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.HandleSources;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.GraphQL.Module.Services;

public class MutationInputToHandleSourceDeserializerDelo : IMutationInputToHandleSourceDeserializer
{
    private const string Delimiter = "#";
    private const string CopyFromFile = "CopyFromFile";
    private const string RefFileEds = "RefFileEds";
    private const string RefFile = "RefFile";

    static T DeserializeResult<T>(string source, Func<string,long, T> validResult, Func<T> invalidResult)
    {
        string operation = "";
        string kind = "";
        long id = 0;
        // Anything but exactly three parts is invalid, and a non-numeric id leaves id at 0. So
        // "CopyFromFile#RefFile#42" is valid with id 42, while "CopyFromFile#RefFile#abc" or an id
        // of 0 is not.
        string[] parts = source.Split(Delimiter);

        if (parts.Length == 3)
        {
            operation = parts[0];
            kind = parts[1];
            if (Int64.TryParse(parts[2], out var parsedId))
            {
                id = parsedId;
            }
        }

        if (operation == CopyFromFile && id > 0)
        {
            // The middle part (the kind) and the parsed id are passed on.
            return validResult(kind, id);
        }
        else
        {
            return invalidResult();
        }
    }
    public bool CanDeserialize(string source)
    {
        // Only the two known kinds count as deserializable.
        return DeserializeResult(source, (kind, id) =>
        {
            return kind switch
            {
                RefFileEds => true,
                RefFile => true,
                _ => false,
            };
        }, () => false);
    }

    public IHandleSource Deserialize(string source)
    {
        return DeserializeResult(source, (kind, id) =>
        {
            // RefFileEds points at the EdsData blob with an extra EdsData type, RefFile at the
            // Contents blob; an unknown kind returns null like an invalid string.
            return kind switch
            {
                RefFileEds => new HandleSource(new BlobHandle("EdsData", typeof(IRefFileEds), "EdsData", typeof(IRefFileEdsEdsData), "EdsData", new SimpleEntity(id))),
                RefFile => new HandleSource(new BlobHandle("Contents", typeof(IRefFile), "Contents", null, null, new SimpleEntity(id))),
                _ => null,
            };
        }, () => null);
    }
}
