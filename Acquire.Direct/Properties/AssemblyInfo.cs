using System.Runtime.CompilerServices;

// The tests reach the field definition calls, which only the internal connection class has.
[assembly: InternalsVisibleTo("Acquire.Tests")]
