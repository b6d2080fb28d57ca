/*
 * Empty model type; the reattach view model creates one but reads nothing from it.
 */
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Model;

namespace NorreNex.ViewModel.ReferenceReattach
{
    class ReferenceReattachModel
    {
    }
}
