// Stand-in for the help registration services (MSHelpServices, a COM library on Windows), which
// cannot be had here. It keeps only the types and members that src/RegisterJLCA20Help.cs calls.
// The registered titles live in one plain text file whose path is in the environment variable
// MSHELP_REGISTRY: a line a title, tab-separated: collection (namespace) name, title, language,
// then the .hxs, .hxi, .hxq and .hxr paths.
using System;
using System.Collections.Generic;
using System.IO;

namespace MSHelpServices
{
    public enum HxRegNamespacePropId
    {
        enum_HxRegNamespaceProp_TitleList
    }

    // Each value is the column of the registry file that holds the property.
    public enum HxRegTitlePropId
    {
        enum_HxRegTitleProp_TitleName = 1,
        enum_HxRegTitleProp_Language = 2,
        enum_HxRegTitleProp_TitleFile = 3,
        enum_HxRegTitleProp_IndexFile = 4,
        enum_HxRegTitleProp_QueryFile = 5,
        enum_HxRegTitleProp_AttrIndexFile = 6
    }

    public enum HxRegisterSession_InterfaceType
    {
        HxRegisterSession_IHxRegister
    }

    public interface IHxRegistryWalker
    {
        IHxRegNamespaceList get_RegisteredNamespaceList(string bstrFilter);
    }

    public interface IHxRegNamespaceList
    {
        int Count { get; }
        IHxRegNamespace ItemAt(int index);
    }

    public interface IHxRegNamespace
    {
        string Name { get; }
        object GetProperty(HxRegNamespacePropId propid);
    }

    public interface IHxRegTitleList
    {
        int Count { get; }
        IHxRegTitle ItemAt(int index);
    }

    public interface IHxRegTitle
    {
        object GetProperty(HxRegTitlePropId propid);
    }

    public interface IHxRegisterSession
    {
        void CreateTransaction(string bstrTransactionName);
        object GetRegistrationObject(HxRegisterSession_InterfaceType type);
        void CommitTransaction();
        void RevertTransaction();
    }

    public interface IHxRegister
    {
        void RegisterHelpFileSet(string bstrNamespace, string bstrId, int langId, string bstrTitleFile,
            string bstrIndexFile, string bstrQueryFile, string bstrAttrIndexFile,
            int hxsMediaLoc, int hxqMediaLoc, int hxrMediaLoc, int hxiMediaLoc);
    }

    public class HxRegistryWalker : IHxRegistryWalker
    {
        // Lists the collections in the order they first appear in the file, each with its titles.
        // A missing file throws FileNotFoundException, as the real services fail when nothing is
        // registered.
        public IHxRegNamespaceList get_RegisteredNamespaceList(string bstrFilter)
        {
            NamespaceList namespaces = new NamespaceList();
            foreach (string[] title in RegistryFile.Read())
            {
                Namespace found = (Namespace)namespaces.Find(n => RegistryFile.SameName(n.Name, title[0]));
                if (found == null)
                {
                    found = new Namespace(title[0]);
                    namespaces.Add(found);
                }
                found.Titles.Add(new Title(title));
            }
            return namespaces;
        }
    }

    public class HxRegisterSession : IHxRegisterSession, IHxRegister
    {
        private List<string[]> pending;

        public void CreateTransaction(string bstrTransactionName)
        {
            pending = RegistryFile.Read();
        }

        public object GetRegistrationObject(HxRegisterSession_InterfaceType type)
        {
            return this;
        }

        // Sets the files of a title in a collection: replaces them where the title is registered
        // there, and adds the title where not. The change reaches the file on CommitTransaction.
        public void RegisterHelpFileSet(string bstrNamespace, string bstrId, int langId, string bstrTitleFile,
            string bstrIndexFile, string bstrQueryFile, string bstrAttrIndexFile,
            int hxsMediaLoc, int hxqMediaLoc, int hxrMediaLoc, int hxiMediaLoc)
        {
            if (!pending.Exists(t => RegistryFile.SameName(t[0], bstrNamespace)))
            {
                throw new ArgumentException("The help collection " + bstrNamespace + " is not registered.");
            }
            string[] title = { bstrNamespace, bstrId, langId.ToString(), bstrTitleFile, bstrIndexFile, bstrQueryFile, bstrAttrIndexFile };
            int i = pending.FindIndex(t => RegistryFile.SameName(t[0], bstrNamespace) && RegistryFile.SameName(t[1], bstrId));
            if (i >= 0)
            {
                pending[i] = title;
            }
            else
            {
                pending.Add(title);
            }
        }

        public void CommitTransaction()
        {
            File.WriteAllLines(RegistryFile.Path, pending.ConvertAll(t => String.Join("\t", t)));
            pending = null;
        }

        public void RevertTransaction()
        {
            pending = null;
        }
    }

    internal static class RegistryFile
    {
        internal static string Path
        {
            get { return Environment.GetEnvironmentVariable("MSHELP_REGISTRY"); }
        }

        internal static List<string[]> Read()
        {
            List<string[]> titles = new List<string[]>();
            foreach (string line in File.ReadAllLines(Path))
            {
                if (line.Length > 0)
                {
                    titles.Add(line.Split('\t'));
                }
            }
            return titles;
        }

        internal static bool SameName(string a, string b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal class NamespaceList : List<IHxRegNamespace>, IHxRegNamespaceList
    {
        public IHxRegNamespace ItemAt(int index)
        {
            return this[index - 1];
        }
    }

    internal class TitleList : List<IHxRegTitle>, IHxRegTitleList
    {
        public IHxRegTitle ItemAt(int index)
        {
            return this[index - 1];
        }
    }

    internal class Namespace : IHxRegNamespace
    {
        internal readonly TitleList Titles = new TitleList();

        internal Namespace(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public object GetProperty(HxRegNamespacePropId propid)
        {
            return Titles;
        }
    }

    internal class Title : IHxRegTitle
    {
        private readonly string[] columns;

        internal Title(string[] columns)
        {
            this.columns = columns;
        }

        public object GetProperty(HxRegTitlePropId propid)
        {
            if (propid == HxRegTitlePropId.enum_HxRegTitleProp_Language)
            {
                return Int32.Parse(columns[(int)propid]);
            }
            return columns[(int)propid];
        }
    }
}
