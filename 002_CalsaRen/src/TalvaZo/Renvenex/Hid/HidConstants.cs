using System;

namespace TalvaZo.Renvenex.Hid
{
    /// <summary>
    /// Well-known values used over the wire: USB ids, wheel model, HID feature report ids and
    /// known firmware versions. Kept here so they can be changed in one place.
    /// </summary>
    public static class HidConstants
    {
        /// <summary>
        /// The manager matches vendors by four-digit uppercase hex text, e.g. "35EE" for this
        /// value.
        /// </summary>
        public const int VendorId = 0x35EE;

        /// <summary>Renvenex GT4 product id</summary>
        public const int ArturaGt4ProductId = 0x1049;

        /// <summary>Renvenex Sport product id</summary>
        public const int ArturaSportProductId = 0x1051;

        /// <summary>Renvenex Pro product id</summary>
        public const int ArturaProProductId = 0x1053;

        /// <summary>Renvenex Ultimate product id</summary>
        public const int ArturaUltimateProductId = 0x1054;

        /// <summary>Renvenex Aura GT product id</summary>
        public const int AuraGTProductId = 0x1096;

        public const string ApplicationTitle = "CalsaRen Control Center";
        public const string RenvenexUrl = "https://www.calsaren.example";

        public const string WheelModelGt4 = "gt4";
        public const string WheelModelSport = "sport";
        public const string WheelModelPro = "pro";
        public const string WheelModelUltimate = "ultimate";
        public const string WheelModelAuraGT = "aura-gt";

        /// <summary>
        /// Byte 0 of every report buffer is the HID report id and byte 1 the feature report id, so
        /// the payload starts at index 2.
        /// </summary>
        public const int ReadByteArrayIndexOffset = 1;

        /// <summary>Position of the feature report id in a hid byte array</summary>
        public const int FeatureIdByteArrayPosition = 1;

        /// <summary>How many feature reports are read when loading a device</summary>
        public const int AmountReadFeatureIds = 3;

        /// <summary>
        /// Feature report ids seen on the wire:
        /// Version info - firmware, hardware and bootloader version
        /// Config settings - read with id 2, written back with id 4
        /// Button mappings
        /// </summary>
        public const int VersionInfoReadFeatureId = 1;
        public const int ConfigSettingsReadFeatureId = 2;
        public const int ButtonMappingsReadFeatureId = 3;
        /// <summary>
        /// Replaces read id 2 at index 1 when config bytes are stored, so they can go back to the
        /// device as read. Both ids are skipped when comparing reports.
        /// </summary>
        public const int ConfigSettingsWriteFeatureId = 4;

        /// <summary>
        /// Decimal, so 2.1 is held exactly rather than as a binary fraction.
        /// </summary>
        public const decimal FirmwareWithoutLegacyButtonMapping = 2.1m;

        public const decimal FirmwareWithCustomModifier = 2.1m;

        public const decimal FirmwareWithLedSettings = 2.1m;
    }
}
