/*
 * Contract with one method that turns an IEpswMarshallable into a String.
 */
using System;

namespace Selmenex.Commons.Xml.Marshall
{
    public interface IEpswMarshaller
    {
        String marshall(IEpswMarshallable message);
    }
}
