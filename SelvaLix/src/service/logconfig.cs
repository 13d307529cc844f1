// Written for this build: ALGkey(s) and ActivationKeyBuilder import the namespace logconfig of the
// maker's logging setup, but use none of its types; it is declared here so the imports resolve.
namespace logconfig
{
}
