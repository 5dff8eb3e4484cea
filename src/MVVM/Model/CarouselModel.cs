/*
 * Drives a two-slide rotating banner. It pairs a localized caption with an image path by index and
 * shows slide 0 at construction. A DispatcherTimer then advances the index every five seconds and
 * pushes the new pair into CarouselText and CarouselImage, whose change events let bound views
 * refresh. The timer is created on the constructing thread's dispatcher, so the model has to be
 * built on the UI thread, and its ticks arrive there.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using winBundle.Core;
using i18n = winBundle.resources.i18n;

namespace winBundle.MVVM.Model;

internal class CarouselModel : INotifyPropertyChanged
{
    private int _carouselIdx;
    /// <summary>
    /// Slide count used for wrap-around; it has to match the length of both arrays below, or
    /// indexing goes out of range.
    /// </summary>
    private const int CAROUSEL_IMAGE_NUMBER = 2;
    private const int CAROUSEL_ROTATION_INTERVAL = 5;
    private readonly DispatcherTimer _carouselTimer;

    private string _carouselText;
    private string _carouselImage;

    public string CarouselText
    {
        get { return _carouselText; }
        set
        {
            _carouselText = value;
            OnPropertyChanged(nameof(CarouselText));
        }
    }

    public string CarouselImage
    {
        get { return _carouselImage; }
        set
        {
            if (_carouselImage != value)
            {
                _carouselImage = value;
                OnPropertyChanged(nameof(CarouselImage));
            }
        }
    }

    /// <summary>
    /// Field initializers run before the constructor body, so both arrays are filled by the time
    /// the constructor calls UpdateCarousel(0).
    /// </summary>
    private readonly string[] _carouselTextArray =
    {
            i18n.Resources.ResourceManager.GetString("InstallationCarousel1"),
            i18n.Resources.ResourceManager.GetString("InstallationCarousel2")
        };

    private readonly string[] _carouselImageSource =
    {
            "/Bundle;component/resources/img/installationCarousel_0.png",
            "/Bundle;component/resources/img/installationCarousel_1.png"
        };

    public CarouselModel()
    {
        LogWriter.Instance.Log(string.Format("[{0}] Starting carousel...", GetType().Name));
        UpdateCarousel(_carouselIdx);
        _carouselTimer = StartTimer(CheckCarouselTimerCallback, CAROUSEL_ROTATION_INTERVAL);
    }

    private void CheckCarouselTimerCallback(object sender, EventArgs e)
    {
        // Wraps the index: with two slides, 0 becomes 1, and 1 becomes (1 + 1) % 2 = 0.
        _carouselIdx = (_carouselIdx + 1) % CAROUSEL_IMAGE_NUMBER;
        UpdateCarousel(_carouselIdx);
    }

    private void UpdateCarousel(int idx)
    {
        CarouselText = _carouselTextArray[idx];
        CarouselImage = _carouselImageSource[idx];
    }

    private DispatcherTimer StartTimer(EventHandler timerHandler, double interval)
    {
        DispatcherTimer timer = new();
        timer.Tick += timerHandler;
        timer.Interval = TimeSpan.FromSeconds(interval);
        timer.Start();
        return timer;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
