-- The tables that MetadataDapperDbContextExtensions and AclItemDapperDbContextExtensions write:
-- one row per field, and one per access right, of an owner (OriginalId, OriginalType).
CREATE TABLE [MetadataEntity]
(
    [Id] uniqueidentifier NOT NULL,
    [IsMetadataContent] bit NOT NULL,
    [ApplicationId] uniqueidentifier NOT NULL,
    [MetadataId] uniqueidentifier NOT NULL,
    [OriginalId] nvarchar(50) NOT NULL,
    [OriginalType] nvarchar(256) NOT NULL,
    [MetaFieldName] nvarchar(256) NULL,
    [FieldDisplayName] nvarchar(max) NULL,
    [FieldValueType] nvarchar(256) NULL,
    [DisplayName] nvarchar(max) NULL,
    [ParentId] uniqueidentifier NULL,
    [FieldType] int NOT NULL,
    [IsCultureSpecific] bit NOT NULL,
    [LanguageName] nvarchar(50) NULL,
    [BooleanValue] bit NULL,
    [DoubleValue] float NULL,
    [DateTimeValue] datetime2 NULL,
    [StringValue] nvarchar(max) NULL,
    [GuidValue] uniqueidentifier NULL,
    [FieldValueTexts] nvarchar(max) NULL,
    [FieldValues] nvarchar(max) NULL,
    [DefaultValue] nvarchar(max) NULL,
    [RelatedFieldNameJson] nvarchar(max) NULL,
    [FieldSelectionValueJson] nvarchar(max) NULL,
    [SortOrder] nvarchar(50) NULL,
    [Sort] int NOT NULL,
    [AllowNulls] bit NOT NULL,
    [AllowSearch] bit NOT NULL,
    [AllowToView] bit NOT NULL,
    [AllowToModify] bit NOT NULL,
    [IsMultipleLanguage] bit NOT NULL,
    CONSTRAINT [PK_MetadataEntity] PRIMARY KEY ([Id], [ApplicationId])
);

CREATE TABLE [ACLItemEntity]
(
    [Id] uniqueidentifier NOT NULL,
    [ApplicationId] uniqueidentifier NOT NULL,
    [OriginalId] nvarchar(50) NOT NULL,
    [OriginalType] nvarchar(256) NOT NULL,
    [ObjectId] nvarchar(256) NULL,
    [ObjectCode] nvarchar(256) NULL,
    [ObjectName] nvarchar(max) NULL,
    [ObjectType] nvarchar(256) NULL,
    [AccessType] nvarchar(50) NULL,
    CONSTRAINT [PK_ACLItemEntity] PRIMARY KEY ([Id], [ApplicationId])
);
