namespace Attain.Api.Configuration.MemoryGuard
{
}
