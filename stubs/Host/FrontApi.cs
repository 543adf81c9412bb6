// Stand-in for the point-of-sale host's plug-in API (Resto.Front.Api): only the members the
// plug-in calls, and FrontHost/Order, a plain in-memory host for the example and the tests.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        void AddWarningMessage(string message);
        void AddErrorMessage(string message);
        void AddOrderExternalData(IOrder order, string key, string value);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
    }

    /// <summary>
    /// Warnings, errors and progress text are only recorded in Messages and ProgressBarMessage, and
    /// nothing appears on screen, unlike the host, which shows them to the user.
    /// </summary>
    public class FrontHost : IOperationService, IViewManager
    {
        private readonly Dictionary<Tuple<Guid, string>, string> _externalData = new Dictionary<Tuple<Guid, string>, string>();

        public List<string> Messages { get; } = new List<string>();
        public string ProgressBarMessage { get; private set; }

        public void AddWarningMessage(string message) => Messages.Add("warning: " + message);
        public void AddErrorMessage(string message) => Messages.Add("error: " + message);
        public void AddOrderExternalData(IOrder order, string key, string value) => _externalData[Tuple.Create(order.Id, key)] = value;

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            return _externalData.TryGetValue(Tuple.Create(order.Id, key), out var value) ? value : null;
        }

        public void ChangeProgressBarMessage(string message) => ProgressBarMessage = message;
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
    }
}
