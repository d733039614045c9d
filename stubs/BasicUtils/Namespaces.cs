// Stand-in for the maker's BasicUtils library, which is not available. The project names these
// namespaces in using directives but uses nothing from them.
namespace BasicUtils.BU { }
namespace BasicUtils.WPF.MswReporting { }
namespace System.Interactivity.Tools { }
