/*
 * Declares late-bound COM interfaces over the Windows Shell automation objects. Together the
 * members support one chain of calls. Create a Shell, then call NameSpace with a directory to get
 * a Folder, and ParseName an item in it to get a FolderItem. Cast its GetLink value to
 * ShellLinkObject, set Path, Description, WorkingDirectory and the icon, then call Save. Every
 * interface is IDispatch-based, so each call is looked up by DispId at run time, and a wrong
 * DispId fails only when that member is called.
 */
namespace Shell32
{
    // Minimal Shell32 interop for creating .lnk shortcut files
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"),
    DefaultMember("Title"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        /// <summary>
        /// DispId 0 makes Title the default member, which matches the DefaultMember attribute on
        /// the interface. Here it can only be read.
        /// </summary>
        [DispId(0)]
        string Title { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// The name is looked up inside this Folder. The result comes back as an interface pointer
        /// that the runtime wraps as FolderItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem ParseName([In, MarshalAs(UnmanagedType.BStr)] string bName);
    }

    [ComImport, DefaultMember("Name"), Guid("FAC32C80-CBE4-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        [DispId(0)]
        string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Returned as a plain object over IDispatch. To use it as a shortcut, it has to be cast to
        /// ShellLinkObject, which queries the COM object for that interface's GUID.
        /// </summary>
        [DispId(0x60020005)]
        object GetLink { [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

    }

    /// <summary>
    /// Only the members that are used are declared. Calls go through IDispatch by their DispIds,
    /// so the declaration order does not have to follow the native vtable.
    /// </summary>
    [ComImport, Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellLinkDual2 : IShellLinkDual
    {
        /// <summary>
        /// Both accessors marshal the string as a BSTR. Path is the target that the shortcut points
        /// to.
        /// </summary>
        [DispId(0x60020000)]
        string Path { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x60020002)]
        string Description { [DispId(0x60020002), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x60020002), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x60020004)]
        string WorkingDirectory { [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Takes the file that supplies the icon and the index of the icon within that file.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000E)]
        void SetIconLocation([In, MarshalAs(UnmanagedType.BStr)] string bs, [In] int iIcon);
        /// <summary>
        /// Optional lets a caller leave out the location. The argument is marshaled as a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000F)]
        void Save([In, Optional, MarshalAs(UnmanagedType.Struct)] object vWhere);
    }

    /// <summary>
    /// Left empty because members are reached by DispId, not by vtable slot, so the derived
    /// interface needs nothing declared here.
    /// </summary>
    [ComImport, Guid("88A05C00-F000-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellLinkDual
    {
    }

    /// <summary>
    /// Shares the GUID of IShellLinkDual2, so it is a second name for the same COM interface and
    /// adds no members.
    /// </summary>
    [ComImport, Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellLinkObject : IShellLinkDual2
    {
    }

    /// <summary>
    /// With CoClass and ComImport together, C# code can write new Shell(), which creates a
    /// ShellClass object and returns it through this interface.
    /// </summary>
    [ComImport, Guid("D8F015C0-C278-11CE-A49E-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    CoClass(typeof(ShellClass))]
    public interface Shell
    {
        /// <summary>
        /// vDir is marshaled as a VARIANT, so a path string can be passed in directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020002)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Folder NameSpace([In, MarshalAs(UnmanagedType.Struct)] object vDir);
    }

    /// <summary>
    /// Has no members. The runtime creates the COM object registered under this GUID, and
    /// ClassInterface None stops a class interface from being generated.
    /// </summary>
    [ComImport, Guid("13709620-C279-11CE-A49E-444553540000"), ClassInterface(ClassInterfaceType.None)]
    public class ShellClass
    {
    }
}
