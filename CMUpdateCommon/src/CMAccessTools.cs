/*
 * Declares an empty internal class in the namespace, with no members.
 */
namespace CMUpdateCommon
{
  class CMAccessTools
  {



  }
}
