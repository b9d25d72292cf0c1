using System;

using Acquire.Direct.Settings;
using Acquire.Direct.Definitions;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Data;

namespace Acquire.Direct
{
    /// <summary>
    /// Factory for creating all acQuire Direct instances.
    /// </summary>
    /// <example>
    /// To create an instance of ISybeVia, the root of the acQuire Direct API, the
    /// following code is used:
    /// <code>
    ///   ISybeVia acqDirect = SybeViaFactory.CreateSybeVia();
    /// </code>
    /// or the generic version for C#:
    /// <code>
    ///   ISybeVia acqDirect = SybeViaFactory.CreateSybeVia&lt;ISybeVia&gt;();
    /// </code>
    /// From the root object all other instances are created.
    /// </example>
    public static class SybeViaFactory
    {
        /// <summary>
        /// Allows the caller to set the location of the acQuire Direct DLLs.
        /// </summary>
        /// <param name="path">
        /// A full path to the location of the directory where the acQuire Direct
        /// binaries are located, i.e. "c:\Program Files\acQuire Direct\Acquire Direct Binaries\x86".
        /// </param>
        public static void SetDllPath(string path)
        {
            // It is important to set both paths, so that when .NetFramework calls unmanaged 
            // code, it will properly resolve the dll path.
            //
            // To set the unmanaged environment, use native function call to SetDllDirectory
            AcqInterfaceNativeMethods.SetDllDirectory(path);
            // To set the setting inside the unmanaged environment, use AcqHSetDllsFolder
            AcqInterfaceNativeMethods.AcqHSetDllsFolder(path);
        }

        /// <summary>
        /// Creates a new instance of an acQuire Direct object.
        /// </summary>
        /// <returns>
        /// An object representing an acQuire Direct component object.
        /// </returns>
        public static ISybeVia CreateSybeVia()
        {
            // Every call returns a new, separate root object; nothing is cached or shared between
            // callers.
            return new SybeVia();
        }

        /// <summary>
        /// Creates a new instance of an acQuire Direct object.
        /// </summary>
        /// <returns>
        /// An object representing an acQuire Direct component object.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// The requested interface is not supported.
        /// </exception>
        public static T CreateSybeVia<T>() where T : class
        {
            // Only an exact match with ISybeVia is accepted. Any other type falls through to
            // the exception, even one that SybeVia also implements or derives from, such as
            // object. The as cast cannot yield null here because SybeVia implements
            // ISybeVia.
            if (typeof(T) == typeof(ISybeVia))
                return CreateSybeVia() as T;

            // Reached for every T other than ISybeVia, so supporting another interface means
            // adding another type check above this line.
            throw new ArgumentException("The requested interface is not supported.");
        }

        /// <summary>
        /// Creates an instance of a Field object that matches the acQuire Direct field definitions.
        /// </summary>
        /// <remarks>
        /// This is a convenience method for constructing a Field object that is
        /// used as a parameter to the call to AcquireSelectedData.  This method
        /// is not required, and is supplied to allow customers to avoid having
        /// to know about the internal components of this object.
        /// <para>
        /// This replaces the unmanaged acq_createField() function.
        /// </para>
        /// </remarks>
        /// <param name="name">
        /// The name of the field to be defined.
        /// </param>
        /// <returns>
        /// An IField implementation.
        /// </returns>
        public static IField CreateField(string name)
        {
            // The name is passed through unchanged, and each call returns a new Field.
            return new Field(name);
        }

        /// <summary>
        /// Creates a coordinate set that represents coordinate data.
        /// </summary>
        /// <param name="east">
        /// The coordinate in the east direction.
        /// </param>
        /// <param name="north">
        /// The coordinate in the north direction.
        /// </param>
        /// <param name="rl">
        /// The coordinate in the reduce level direction.
        /// </param>
        /// <returns>
        /// An instance of a Coordinate object that this component supports.
        /// </returns>
        public static ICoordinate CreateCoordinate(double east, double north, double rl)
        {
            // Arguments keep the east, north, rl order of the Coordinate constructor.
            return new Coordinate(east, north, rl);
        }

        /// <summary>
        /// Creates an instance of a ParamData object that stores acquire data.
        /// </summary>
        /// <returns>
        /// An instance of a ParamData object.
        /// </returns>
        /// <remarks>
        /// This is only used by people trying to optimize calls to QueryData,
        /// and won't have to use this by default.
        /// </remarks>
        public static IParamData CreateParamData()
        {
            // A fresh ParamData is returned on every call.
            return new ParamData();
        }

        /// <summary>
        /// Creates an instance of a GeometryOperation object that represents
        /// geometrical data operations.
        /// </summary>
        /// <returns>
        /// An instance of a GeometryOperation object.
        /// </returns>
        public static IGeometryOperation CreateGeometryOperation()
        {
            // A new GeometryOperation is returned on every call, with no state shared between
            // them.
            return new GeometryOperation();
        }
    }
}
