// Namespaces that only using lines name; nothing in them is used.
namespace TelleDex.Networking
{
}

namespace TelleDex.DataModel.DataCommon
{
}

namespace TelleDex.DataModel.RepositoryData
{
}

namespace TelleDex.DataModel.PF1v1
{
}

namespace TelleDex.DataModel.MatchRally
{
}
