namespace Selmenex.Commons.Xml.Marshall
{
    /// <summary>
    /// Marks an outgoing message that an IEpswMarshaller may turn into its XML form.
    /// </summary>
    public interface IEpswMarshallable
    {
    }
}
