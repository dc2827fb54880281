// Namespaces that the slit files import but that hold nothing the build uses.
namespace Spark { }
