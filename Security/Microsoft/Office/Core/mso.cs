/*
 * Declares the part of the Excel and Office COM type libraries the program calls: shape and
 * tri-state enums, Shape and Shapes for reading and inserting pictures, and Sheets, Range and
 * Workbooks. Each type carries TypeIdentifier, so the runtime treats it as equivalent to the
 * same-named type from the real type library, and objects returned by Excel can be cast across
 * assemblies. A session opens a workbook through Workbooks.Open, reaches a worksheet through
 * Sheets, then cells through Range or drawings through Shapes. Members are matched to Excel by
 * DispId, so those numbers must stay as they are.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{

    #region enum MsoShapeType
    /// <summary>
    /// The scope GUID and full type name together form the equivalence key, so changing either
    /// breaks the match with Excel's own MsoShapeType.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoShapeType")]
    public enum MsoShapeType
    {
        /// <summary>
        /// This is the only member below zero; the others run from 1 to 26 without gaps, so a table
        /// indexed by this value needs a separate path for -2.
        /// </summary>
        msoShapeTypeMixed=-2,
        msoAutoShape=1,
        msoCallout=2,
        msoChart=3,
        msoComment=4,
        msoFreeform=5,
        msoGroup=6,
        msoEmbeddedOLEObject=7,
        msoFormControl=8,
        msoLine=9,
        msoLinkedOLEObject=10,
        msoLinkedPicture=11,
        msoOLEControlObject=12,
        msoPicture=13,
        msoPlaceholder=14,
        msoTextEffect=15,
        msoMedia=16,
        msoTextBox=17,
        msoScriptAnchor=18,
        msoTable=19,
        msoCanvas=20,
        msoDiagram=21,
        msoInk=22,
        msoInkComment=23,
        msoSmartArt=24,
        msoSlicer=25,
        msoWebVideo=26
    }
    #endregion
    #region enum MsoTriState
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        /// <summary>
        /// msoTrue is -1, the COM VARIANT_BOOL value for true, while msoCTrue is 1, so a test for
        /// equality with 1 misses values reported as msoTrue.
        /// </summary>
        msoTrue=-1,
        msoFalse=0,
        msoCTrue=1,
        /// <summary>
        /// Toggle and Mixed are neither true nor false, so code that turns a tri-state into a bool
        /// has to choose what they mean.
        /// </summary>
        msoTriStateToggle=-3,
        msoTriStateMixed=-2
    }
    #endregion
}

namespace Microsoft.Office.Interop.Excel
{

    #region interface Shape
    /// <summary>
    /// This interface is IDispatch-only, so each member is invoked late-bound through
    /// IDispatch::Invoke by its DispId. Member order here does not matter, but the DispIds must
    /// match Excel's.
    /// </summary>
    [ComImport]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00024439-0000-0000-C000-000000000046")]
    public interface Shape
    {
        [DispId(110)]
        string Name{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][return:  MarshalAs(UnmanagedType.BStr)][DispId(110)] get;[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(110)][param: In, MarshalAs(UnmanagedType.BStr)] set;}
        [DispId(108)]
        Microsoft.Office.Core.MsoShapeType Type{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(108)] get;}
        [DispId(1891)]
        string AlternativeText{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][return:  MarshalAs(UnmanagedType.BStr)][DispId(1891)] get;[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(1891)][param: In, MarshalAs(UnmanagedType.BStr)] set;}
    }
    #endregion
    #region interface Shapes
    [ComImport]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0002443A-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    public interface Shapes : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId 0 is the default member, so indexing the collection and calling _Default reach
        /// the same call. Index travels as a VARIANT, so it can hold either a number or a shape
        /// name.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return:  MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Excel.Shape _Default([In, MarshalAs(UnmanagedType.Struct)] object Index);
        /// <summary>
        /// DispId -4 is the standard enumerator member, and the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, which lets foreach work over Shapes.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return:  MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
        /// <summary>
        /// LinkToFile and SaveWithDocument take MsoTriState values rather than bool. Position and
        /// size are sent as single-precision floats, and the method returns the newly added Shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1723)]
        [return:  MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Excel.Shape AddPicture([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In] Microsoft.Office.Core.MsoTriState LinkToFile, [In] Microsoft.Office.Core.MsoTriState SaveWithDocument, [In] float Left, [In] float Top, [In] float Width, [In] float Height);
    }
    #endregion
    #region interface Sheets
    /// <summary>
    /// Unlike Shape and Range, this interface is dual, so calls can be bound through the vtable as
    /// well as by DispId.
    /// </summary>
    [ComImport]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("000208D7-0000-0000-C000-000000000046")]
    public interface Sheets : System.Collections.IEnumerable
    {
        [DispId(118)]
        int Count{[MethodImpl(MethodImplOptions.InternalCall)][DispId(118)] get;}
        /// <summary>
        /// The item property returns a bare IDispatch object, so callers must cast it to the sheet
        /// type they expect.
        /// </summary>
        [DispId(170)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index]{[MethodImpl(MethodImplOptions.InternalCall)][DispId(170)][return:  MarshalAs(UnmanagedType.IDispatch)] get;}
        /// <summary>
        /// SpecialName marks this method as the getter of the default member at DispId 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(0)]
        [return:  MarshalAs(UnmanagedType.IDispatch)]
        object get__Default([In, MarshalAs(UnmanagedType.Struct)] object Index);
    }
    #endregion
    #region interface Range
    [ComImport]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range : System.Collections.IEnumerable
    {
        [DispId(241)]
        Microsoft.Office.Interop.Excel.Range Columns{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(241)][return:  MarshalAs(UnmanagedType.Interface)] get;}
        [DispId(118)]
        int Count{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(118)] get;}
        /// <summary>
        /// Both indices are optional VARIANTs, so the indexer accepts one or two arguments, and the
        /// setter writes through the same DispId 0.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex]{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(0)][return:  MarshalAs(UnmanagedType.Struct)] get;[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(0)][param: In, Optional, MarshalAs(UnmanagedType.Struct)] set;}
        [DispId(258)]
        Microsoft.Office.Interop.Excel.Range Rows{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][DispId(258)][return:  MarshalAs(UnmanagedType.Interface)] get;}
        /// <summary>
        /// Text comes back as a VARIANT-typed object rather than a string, so callers must convert
        /// it themselves.
        /// </summary>
        [DispId(138)]
        object Text{[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)][return:  MarshalAs(UnmanagedType.Struct)][DispId(138)] get;}
    }
    #endregion
    #region interface Workbooks
    [ComImport]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [DefaultMember("_Default")]
    public interface Workbooks : System.Collections.IEnumerable
    {
        /// <summary>
        /// LCIDConversion(15) makes the runtime insert the caller's locale ID as unmanaged argument
        /// 15, counting from zero. Filename is argument 0 and CorruptLoad is argument 14, so the
        /// LCID goes last. Optional arguments the caller omits are sent as missing VARIANTs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1923)]
        [LCIDConversion(15)]
        [return:  MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Excel.Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object UpdateLinks, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Format, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Delimiter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Editable, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Notify, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Converter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }
    #endregion
    #region enum XlFixedFormatType
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFixedFormatType")]
    public enum XlFixedFormatType
    {
        xlTypePDF=0,
        xlTypeXPS=1
    }
    #endregion
}
