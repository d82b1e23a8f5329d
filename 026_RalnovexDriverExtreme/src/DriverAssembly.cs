// The driver's assembly, as the Device module's loader and EndpointDefinitionProvider find it.
[assembly: Ralnovex.Driver.Attributes.Driver]
