// Namespaces that using directives name and that hold nothing this library uses.
namespace SolviTec.ExtensionMethods { }
namespace SolviTec.CommentExtensions { }
namespace SolviTec.Output_data { }
namespace SolviTec.MSW { }
