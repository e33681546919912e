using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace ZwStart.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // SimpleIoc returns one shared default MainViewModel, so Main gives the same instance
            // on every call.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }
        
        public static void Cleanup()
        {
        }
    }
}
