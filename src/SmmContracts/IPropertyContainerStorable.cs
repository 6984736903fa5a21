namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// An object that the shared data store keeps: it writes itself to and reads itself from a property container.
    /// </summary>
    public interface IPropertyContainerStorable
    {
        SharedObjectId Id { get; }
        /// <summary>
        /// SimpleIpcMessage has one Changed member per SharedObjectId member, in the same order.
        /// </summary>
        SimpleIpcMessage ChangeMessageId { get; }
        void ToPropertyContainer(IPropertyContainer container);
        void FromPropertyContainer(IPropertyContainer container);
    }
}
