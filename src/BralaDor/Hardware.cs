// The data classes of matches and topics import BralaDor.Hardware but use nothing from it: the
// namespace is declared so that import resolves.
namespace BralaDor.Hardware
{
}
