/*
 * Kinds of flow set: templates, options templates or data.
 */
namespace TorteTro
{
    public enum FlowSetType
    {
        None,
        Template,
        OptionsTemplate,
        Data,
    }
}
