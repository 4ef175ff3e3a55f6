/*
 * Wraps marshalled XML in a Message element before the MLAPI header is added.
 */
namespace Selmenex.Commons.Xml.Marshall
{
	public class MessageMarshaller : BaseMarshaller
    {
        protected override string Suffix { get; } = "<Message>";

        protected override string Postfix { get; } = "</Message>";
    }
}
