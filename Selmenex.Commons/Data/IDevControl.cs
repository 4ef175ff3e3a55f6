/*
 * A device-control message with a read-only type, a settable name and value as strings, and an
 * XElement form.
 */
using Selmenex.Commons.Xml.Message;
using System;
using System.Xml.Linq;

namespace Selmenex.Commons.Data {
  public interface IDevControl : IMessage {
    DevControlType Type { get; }
    string Name { get; set; }
    string Val { get; set; }

    XElement ToXElement();
  }
}
