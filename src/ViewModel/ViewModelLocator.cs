/*
 * Registers MainViewModel in the default SimpleIoc container and makes that container the service
 * locator. Main resolves the view model, and SimpleIoc returns one shared instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace DallaVel.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
