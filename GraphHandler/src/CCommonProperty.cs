/*
 * Declares a class with no members, so it serializes to an empty JSON object.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class CCommonProperty
    {

    }
}
