/*
 * Holds one content block of a post, with a type, text content and a list of gallery image
 * strings, and lets the view step through the gallery in a loop. Changing the index raises change
 * notifications for the current image and the counter.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RalreVia.ViewModels;

public partial class PostContentBlock : ObservableObject
{
    [ObservableProperty]
    private string _type = "Text";

    [ObservableProperty]
    private string _content = string.Empty;

    [ObservableProperty]
    private List<string> _galleryImages = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentGalleryImage))]
    [NotifyPropertyChangedFor(nameof(GalleryCounter))]
    private int _currentGalleryIndex = 0;

    /// <summary>
    /// Returns an empty string when the list is empty or the index is out of range, instead of
    /// throwing.
    /// </summary>
    public string CurrentGalleryImage => 
        (GalleryImages != null && GalleryImages.Count > 0 && CurrentGalleryIndex >= 0 && CurrentGalleryIndex < GalleryImages.Count) 
        ? GalleryImages[CurrentGalleryIndex] 
        : string.Empty;

    /// <summary>
    /// Shows a one-based position, so index 0 of 3 images reads 1/3.
    /// </summary>
    public string GalleryCounter => 
        (GalleryImages != null && GalleryImages.Count > 0) 
        ? $"{CurrentGalleryIndex + 1}/{GalleryImages.Count}" 
        : "";
        
    public bool HasMultipleImages => GalleryImages != null && GalleryImages.Count > 1;

    [RelayCommand]
    private void NextImage()
    {
        if (GalleryImages == null || GalleryImages.Count == 0) return;
        // Wraps to the start: with 3 images, index 2 becomes 0.
        CurrentGalleryIndex = (CurrentGalleryIndex + 1) % GalleryImages.Count;
    }

    [RelayCommand]
    private void PrevImage()
    {
        if (GalleryImages == null || GalleryImages.Count == 0) return;
        // Adding the count first keeps the result non-negative: with 3 images, index 0 becomes
        // (0-1+3)%3 = 2.
        CurrentGalleryIndex = (CurrentGalleryIndex - 1 + GalleryImages.Count) % GalleryImages.Count;
    }
}
