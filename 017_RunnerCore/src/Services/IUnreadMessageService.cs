/*
 * Declares unread-count tracking keyed by view-model objects, including an overload that also
 * takes a delay. It also declares binding several view models into a BindModel.
 */
using Runner.Core.Models;
using System.Collections.Concurrent;

namespace Runner.Core.Services
{
  public interface IUnreadMessageService
  {
    T GetViewModel<T>(object viewModel)
      where T : class;

    void SetUnreadCount(object viewModel, int count);

    void SetUnreadCount(object viewModel, int count, int delay);

    void SetBind(params object[] viewModels);

    BindModel GetBind(object viewModel);

    void Remove(object viewModel);
  }
}
