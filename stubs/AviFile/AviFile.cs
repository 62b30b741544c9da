// Stand-in for the AviFile library (AVI output), which no package registry serves: SFX.cs imports
// its namespace and calls nothing of it.
namespace AviFile
{
}
