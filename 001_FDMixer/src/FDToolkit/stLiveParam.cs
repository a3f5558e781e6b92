/*
 * Value type pairing a parameter name with its string value.
 */
namespace FDToolkit
{
public struct stLiveParam
{
  public string ParamName;
  public string ParamVal;
}

}//namespace FDToolkit
