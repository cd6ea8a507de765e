/*
 * Stand-in for the native sync tracker player library that 002_DotRocket/src/SyncCWrapper.cs calls.
 * Written from the wrapper's calls: a device holds a base path, each track is read from
 * "<base>_<name>.track" (int32 key count, then per key: int32 row, float32 value, uint8 interpolation:
 * 0 step, 1 linear, 2 smooth, 3 ramp) and evaluated per row.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

struct sync_key
{
	int row;
	float value;
	unsigned char type;
};

struct sync_track
{
	char *name;
	int count;
	struct sync_key *keys;
};

struct sync_device
{
	char *base;
	int count;
	struct sync_track **tracks;
};

static char *copy_string(const char *s)
{
	char *r = malloc(strlen(s) + 1);
	strcpy(r, s);
	return r;
}

struct sync_device *sync_create_device(const char *base)
{
	struct sync_device *d = calloc(1, sizeof(struct sync_device));
	d->base = copy_string(base);
	return d;
}

void sync_destroy_device(struct sync_device *d)
{
	int i;
	if (!d)
		return;
	for (i = 0; i < d->count; i++)
	{
		free(d->tracks[i]->name);
		free(d->tracks[i]->keys);
		free(d->tracks[i]);
	}
	free(d->tracks);
	free(d->base);
	free(d);
}

static void load_track(struct sync_track *t, const char *path)
{
	int i, count;
	FILE *f = fopen(path, "rb");
	if (!f)
		return;
	if (fread(&count, 4, 1, f) == 1 && count > 0)
	{
		t->keys = calloc(count, sizeof(struct sync_key));
		for (i = 0; i < count; i++)
		{
			if (fread(&t->keys[i].row, 4, 1, f) != 1 || fread(&t->keys[i].value, 4, 1, f) != 1 ||
				fread(&t->keys[i].type, 1, 1, f) != 1)
				break;
		}
		t->count = i;
	}
	fclose(f);
}

struct sync_track *sync_get_track(struct sync_device *d, const char *name)
{
	int i;
	char *path;
	struct sync_track *t;
	for (i = 0; i < d->count; i++)
		if (strcmp(d->tracks[i]->name, name) == 0)
			return d->tracks[i];

	t = calloc(1, sizeof(struct sync_track));
	t->name = copy_string(name);
	path = malloc(strlen(d->base) + strlen(name) + 8);
	sprintf(path, "%s_%s.track", d->base, name);
	load_track(t, path);
	free(path);

	d->tracks = realloc(d->tracks, sizeof(struct sync_track *) * (d->count + 1));
	d->tracks[d->count++] = t;
	return t;
}

double sync_get_val(const struct sync_track *t, double row)
{
	int i;
	double a, b, x;
	if (t->count == 0)
		return 0.0;
	if (row < t->keys[0].row)
		return t->keys[0].value;
	for (i = 0; i + 1 < t->count && t->keys[i + 1].row <= row; i++)
		;
	if (i + 1 >= t->count)
		return t->keys[i].value;

	a = t->keys[i].value;
	b = t->keys[i + 1].value;
	x = (row - t->keys[i].row) / (double)(t->keys[i + 1].row - t->keys[i].row);
	switch (t->keys[i].type)
	{
	case 0:
		return a;
	case 2:
		x = x * x * (3 - 2 * x);
		break;
	case 3:
		x = x * x;
		break;
	}
	return a + (b - a) * x;
}
