/*
 * Empty subclass of the connected-block builder implementation, created by both transport
 * commands.
 */
using UnityEngine;

public class TransportSystemBuilderImplementation : ConnectedBlockBuilderImplementation {
    
    
}
